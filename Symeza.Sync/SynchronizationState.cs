namespace Symeza.Sync
{
    /// <summary>
    /// Unknown is 0, so an unset field reads as not connected.
    /// </summary>
    public enum SynchronizationState
    {
        Unknown,
        NotUpToDate,
        Processing,
        Ok,
        Error,
        NotInSyncArea,
        Aborted
    }
}
