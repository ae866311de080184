/*
 * Classifies information messages, such as plain text, clearing, or a synchronization step.
 */
namespace Symeza.Sync
{
    public enum InformationType
    {
        OnlyMessage,
        ItemsDeletedThatAreNotSynchronized,
        ClearMessage,
        EndOfLife,
        SyncOperationStep

    }


}
