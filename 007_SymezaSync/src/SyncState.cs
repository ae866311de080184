namespace Symeza.Sync
{
    /// <summary>
    /// Nothing is 0 and the default; member order fixes each number.
    /// </summary>
    public enum SyncState
    {
        Nothing,
        NotToSynchronize,
        Started,
        WaitForfinish,
        Error,
        Authorization,
        ErrorSynchonizeAgain
    }
}
