using System;
using System.Collections.Generic;
using System.IO;
using Symeza.Proteam.Web.Services.REST;

namespace Symeza.Proom.ClientApi.Sync
{
    /// <summary>
    /// The item operations of the sync provider. Each sets the connection's LastMethodResultState.
    /// Queries return null when they fail; changes always return a result whose Status says how
    /// it went (MoveProjectNotAllowed, MoveBetweenProjectRoomsNotAllowed, FileAlreadyExists, …).
    /// </summary>
    public static class SyncOperations
    {
        /// <summary>
        /// The project space's root folder (ParentId empty) and everything under it, with the
        /// member's rights; FileVersionId changes with every upload.
        /// </summary>
        public static IList<FileSyncItem> GetSyncItems(this Connection connection, Guid projectSpaceId)
        {
            return connection.Send<List<FileSyncItem>>(nameof(GetSyncItems), "GET", "Sync/ProjectSpaces/" + projectSpaceId + "/Items", null);
        }

        /// <summary>One item; null when it is gone (HttpStatus 404) or the call failed.</summary>
        public static FileSyncItem GetSyncItem(this Connection connection, Guid itemId)
        {
            return connection.Send<FileSyncItem>(nameof(GetSyncItem), "GET", "Sync/Items/" + itemId, null);
        }

        public static ContentResult CreateFolder(this Connection connection, Guid parentFolderId, string name)
        {
            var item = new ContentItem { ParentFolderId = parentFolderId, Name = name, IsFolder = true, CreateIfExists = false };
            return Result(connection, Guid.Empty, connection.Send<ContentResult>(nameof(CreateFolder), "POST", "Folders", item));
        }

        /// <summary>
        /// Uploads size bytes from content as a new file in parentFolderId, or, given
        /// existingItemId, as a new version of that file. progress gets the bytes sent so far;
        /// cancelled is asked before each block and stops the upload (UploadIsCancelled).
        /// </summary>
        public static FileUploadInfo Upload(this Connection connection, Guid parentFolderId, string name, Guid? existingItemId,
            Stream content, long size, Action<long> progress, Func<bool> cancelled)
        {
            var path = "Files?parentFolderId=" + parentFolderId + "&name=" + Uri.EscapeDataString(name ?? string.Empty);
            if (existingItemId.HasValue)
                path += "&itemId=" + existingItemId.Value;
            var info = connection.SendContent<FileUploadInfo>(nameof(Upload), path, content, size, progress, cancelled);
            return info ?? new FileUploadInfo { ItemId = existingItemId ?? Guid.Empty, Status = connection.LastMethodResultState.ToStatus() };
        }

        /// <summary>The stored bytes of the file's current version; the caller disposes the stream.</summary>
        public static Stream Download(this Connection connection, Guid itemId)
        {
            return connection.OpenRead(nameof(Download), "Files/" + itemId + "/Content");
        }

        /// <summary>Moves and/or renames an item.</summary>
        public static ContentResult Move(this Connection connection, Guid itemId, Guid newParentFolderId, string newName)
        {
            var item = new ContentItem { ItemId = itemId, ParentFolderId = newParentFolderId, Name = newName };
            return Result(connection, itemId, connection.Send<ContentResult>(nameof(Move), "PUT", "Items/" + itemId, item));
        }

        /// <summary>Deletes an item, a folder with everything under it.</summary>
        public static ContentResult Delete(this Connection connection, Guid itemId)
        {
            return Result(connection, itemId, connection.Send<ContentResult>(nameof(Delete), "DELETE", "Items/" + itemId, null));
        }

        public static DownloadInfo GetFileLink(this Connection connection, Guid itemId)
        {
            return connection.Send<DownloadInfo>(nameof(GetFileLink), "GET", "Files/" + itemId + "/Link", null);
        }

        private static ContentResult Result(Connection connection, Guid itemId, ContentResult result)
        {
            return result ?? new ContentResult { ItemId = itemId, Status = connection.LastMethodResultState.ToStatus() };
        }
    }
}
