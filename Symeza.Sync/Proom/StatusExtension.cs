/*
 * Replaces a status message with a localized text from Messages when the code is one of the two
 * move-related status codes. Any other code leaves StatusMessage as it was.
 */
using Symeza.Proteam.Web.Services.REST;
using Symeza.Sync.Proom.LocalResources;

namespace Symeza.Sync.Proom
{
    public static class StatusExtension
    {
      public static void CheckMessage(this Status status)
      {
        switch (status.StatusCode)
        {
          case StatusCodes.MoveProjectNotAllowed :
            status.StatusMessage = Messages.MoveProjectNotAllowed;
            break;
          case StatusCodes.MoveBetweenProjectRoomsNotAllowed:
            status.StatusMessage = Messages.MoveBetweenProjectRoomsNotAllowed;
            break;
        }
      }
    }
}
