namespace Symeza.Sync
{
    /// <summary>
    /// None is 0, the default of an unassigned StopMode. Active stops without waiting for the
    /// running synchronisation; the others wait for it.
    /// </summary>
    public enum StopMode
    {
        None, Normal, Error, All, Active
    }
}
