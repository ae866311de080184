namespace Symeza.Sync
{
    /// <summary>
    /// Outcome of a file operation; the name is stored as text before the "/" of a step result.
    /// </summary>
    public enum Result
    {
        OK,
        Retry,
        Failed,
        Cancel
    }
}
