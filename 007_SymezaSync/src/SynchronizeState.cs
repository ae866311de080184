namespace Symeza.Sync
{
    /// <summary>
    /// Undefined is 0, the default; later members are numbered in order.
    /// </summary>
    public enum SynchronizeState
    {
        Undefined,
        Wait,
        Working,
        Error,
        StopedByUser,
        StoppedByProgram,
        ConnectionError,
        Reconnecting
    }
}
