/*
 * Result codes and a Status holder. Unknown is 0 and the other codes follow from 1 in order, so
 * inserting a member shifts every later value.
 */
namespace Symeza.Proteam.Web.Services.REST
{
    public enum StatusCodes
    {
        Unknown = 0,
        OK,
        FileAlreadyExists,
        FileNotExists,
        FolderAlreadyExists,
        FolderNotExists,
        CommunicationError,
        MissingRights,
        InvalidName,
        UploadIsCancelled,
        UploadFileChanged,
        MoveProjectNotAllowed,
        MoveBetweenProjectRoomsNotAllowed
    }

    public class Status
    {
        /// <summary>
        /// A new Status starts as OK with an empty message, not as Unknown.
        /// </summary>
        public Status()
        {
            StatusCode = StatusCodes.OK;
            StatusMessage = string.Empty;
        }

        public StatusCodes StatusCode { get; set; }

        public string StatusMessage { get; set; }
    }
}
