namespace Symeza.Sync
{
    /// <summary>
    /// NotConnected is 0, so an unset field reads as not connected.
    /// </summary>
    public enum SynchronizationState
    {
        NotConnected,
        NeedToSynchronized,
        ActualSynchronized,
        IsSynchronized,
        SynchronizationError,
        IdNotValid
    }
}
