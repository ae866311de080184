namespace Symeza.Sync
{
    /// <summary>
    /// Values are implicit, so None is 0 and the default; inserting or reordering members renumbers
    /// every later one. The names are stored as text in step results ("Failed/FileBusy").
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
        Timeout,
        FileBusy,
        PartiallyOK,
        ServerFileCacheErrorOverflow,
        NetworkException,
        FileSystemError,
        DifferenceSchemeChange,
        DifferentVersionUID,
        ProomAccessError
    }
}
