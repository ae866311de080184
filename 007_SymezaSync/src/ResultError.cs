namespace Symeza.Sync
{
    /// <summary>
    /// Values are implicit, so None is 0 and the default; inserting or reordering members renumbers
    /// every later one.
    /// </summary>
    public enum ResultError
    {
        None,
        WaitForAsyncCallback,
        Connection,
        Authorisation,
        FileAlreadyExists,
        FileNotExists,
        FolderAlreadyExists,
        FolderNotExists,
        CommunicationError,
        ParentNotValid,
        IOException,
        CriticalError,
        GeneralException,        
        CancelByUser,
        InvalidUrl,
        UploadFileChanged,
        MoveProjectNotAllowed,
        MoveBetweenProjectRoomsNotAllowed,
        Unknown,
        Timeout
    }
}
