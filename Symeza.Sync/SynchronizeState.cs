namespace Symeza.Sync
{
    /// <summary>
    /// Initialize is 0, the default; later members are numbered in order.
    /// </summary>
    public enum SynchronizeState
    {
        Initialize,
        Wait,
        Start,
        Error,
        StopNormal,
        StopError,
        ConnectionError,
        Reconnecting,
        StartFinish,
        Warning,
        ErrorOperational
    }
}
