namespace Symeza.Sync
{
    /// <summary>
    /// None is 0 and the default; member order fixes each number, stored in i_syncstate: up to 1
    /// is loaded for a run, 4 and above is an error, 6 is reset before every run.
    /// </summary>
    public enum SyncState
    {
        None,
        Success,
        Canceled,
        Suspended,
        SyncErrorDataIntegrityPossible,
        ErrorConnection,
        SyncWishCanceled
    }
}
