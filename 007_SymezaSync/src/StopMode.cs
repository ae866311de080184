namespace Symeza.Sync
{
    /// <summary>
    /// NotDefined is 0, the default of an unassigned StopMode.
    /// </summary>
    public enum StopMode
    {
        NotDefined, ByUser, ForConfiguration, ForCloseProgram
    }
}
