/*
 * Carries out one synchronisation action on the local disk (creating, rewriting, renaming, moving
 * or deleting a file or folder) and reports the outcome as an IFileOperationResult. StartAction
 * picks the path from the action. Move and CreateOrModify change the disk first, then update the
 * provider's in-memory list and its database through Save1Element, SaveLastWriteTime or
 * DeleteFromDatabase. Paths being changed are registered with the provider's watch-list filter
 * before the disk change and removed again in finally blocks. Failures are caught in most paths
 * and turned into results with a Failed or Retry state, an error code and the exception, rather
 * than thrown to the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Principal;
using System.Security.AccessControl;
using Symeza.ProSystem.Trace;

namespace Symeza.Sync.IO
{
    internal class FileOperation
    {
        FileProvider _Provider;
        /// <summary>
        /// Describes the action: its id, parent id, name, type, size, a source stream opener and an
        /// optional progress callback.
        /// </summary>
        IFileOperationData _OperationData;
        FileOperationCallback _Callback;
        static readonly PTracer log = PTrace.getTracer(Const.NameSpaceForTrace, MethodBase.GetCurrentMethod().DeclaringType);

        internal FileOperation(FileProvider provider, IFileOperationData operationData, FileOperationCallback callback)
        {
            _Provider = provider;
            _OperationData = operationData;
            _Callback = callback;

        }
        /// <summary>
        /// Names are checked for invalid characters on every action except delete, which works from
        /// the id alone. A name such as "a:b" yields a Failed result with ResultError.IOException
        /// before any disk access.
        /// </summary>
        internal IFileOperationResult StartAction()
        {
            if (_OperationData.Action != ChangeType.Delete)
            {
                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                if (_OperationData.Name.IndexOfAny(invalidFileNameChars) != -1)
                    return CreateError(new IOException(string.Format(LocalResources.Messages.InvalidCharacter, _OperationData.Name)), ResultError.IOException);
            }

            switch (_OperationData.Action)
            {
                case ChangeType.Create:
                    return CreateOrModify(true);
                case ChangeType.Content:
                    return CreateOrModify(false);
                case ChangeType.Rename:
                    return Move();
                // The move comes first, so the content is then written at the new location,
                // because CreateOrModify builds its target from IdParent and Name. A failed move
                // is returned without touching the content.
                case ChangeType.MoveAndModify:
                    var resMove = Move();
                    if (resMove.State == Result.OK)
                        return CreateOrModify(false);
                    else
                        return resMove;
                case ChangeType.Delete:
                    // An id with no known entry is treated as already deleted and reported as OK.
                    var fileToDelete = _Provider.GetInformation(_OperationData.Id);
                    if (fileToDelete != null)
                    {
                        string fileOriginalName = fileToDelete.FullName;
                        try
                        {
                            // A top-level directory is not removed from disk. Its creation time is
                            // set to now, any error in doing so is ignored, and its database
                            // record is still deleted.
                            if (fileToDelete.IdParent == "ROOTID" && fileToDelete.Type == FileSystemType.Directory)
                            {
                                try
                                {
                                    DirFile.SetCreationTimeUtc(FileSystemType.Directory, fileToDelete.FullName, DateTime.UtcNow);
                                }
                                catch { }
                            }
                            else
                            {
                                // A nonzero return from DirFile.Delete counts as failure and is
                                // reported through the IOException handler below.
                                if (DirFile.Delete(fileToDelete.Type, fileToDelete.FullName) != 0)
                                    throw new IOException(String.Format("Cannot delete {0}", fileToDelete.FullName));
                            }
                            // The database record is dropped only after the disk step has
                            // succeeded.
                            _Provider.DeleteFromDatabase(fileToDelete.Id);
                        }
                        catch (IOException e)
                        {
                            // I/O errors are reported as FileBusy, access denial as Authorisation
                            // and anything else as Unknown, all with Failed state.
                            log.TraceException(e, fileOriginalName);
                            return CreateError(e, ResultError.FileBusy);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            log.TraceException(e, fileOriginalName);
                            return CreateError(e, ResultError.Authorisation);
                        }
                        catch (Exception e)
                        {
                            log.TraceException(e, fileOriginalName);
                            return CreateError(e);
                        }
                    }

                    return new FileOperationResult { State = Result.OK };
                default:
                    return CreateError(new FileOperationException("Function not implemented for action " + _OperationData.Action.ToString()));
            }
        }

        /// <summary>
        /// Moves or renames the item to Name under the folder of IdParent. DirFile.Move's result
        /// supplies the new id, while the stored entry keeps its version and takes the new name,
        /// path and parent before being saved as an update. Any exception during the move gives a
        /// Failed result with FileBusy and leaves the entry unchanged.
        /// </summary>
        IFileOperationResult Move()
        {
            using (var methodTracer = log.GetMethodTracer())
            {
                var parent = _Provider.GetInformation(_OperationData.IdParent);
                var me = _Provider.GetInformation(_OperationData.Id);
                string sourceFileName = me.FullName;
                string destFileName = Path.Combine(parent.FullName, _OperationData.Name);
                FileData fileData = null;

                try
                {
                    // Both paths are registered before the move and unregistered in the finally
                    // block whether or not the move succeeds.
                    _Provider.FilterOutFromWatchListAdd(destFileName);
                    _Provider.FilterOutFromWatchListAdd(sourceFileName);
                    fileData = DirFile.Move(_OperationData.Type, sourceFileName, destFileName); // creates the target folder
                }
                catch (Exception e)
                {
                    methodTracer.TraceException(e);
                    methodTracer.Trace(sourceFileName, destFileName, parent, me);
                    return CreateError(e, ResultError.FileBusy);
                }
                finally
                {
                    _Provider.FilterOutFromWatchListRemove(destFileName);
                    _Provider.FilterOutFromWatchListRemove(sourceFileName);
                }

                // Changes the shared entry object in place, so the provider's list sees the new
                // values without the entry being re-added.
                var entry = _Provider.FileData.Find(_OperationData.Id); // correspond to "me"
                entry.Name = _OperationData.Name;
                entry.FullName = destFileName;
                entry.IdParent = _OperationData.IdParent;
                _Provider.Save1Element(entry, FileProvider.SaveOperation.Update);

                return new FileOperationResult
                {
                    NewId = fileData.Id.ToString(),
                    NewVersion = entry.Version,
                    State = Result.OK,
                    AdvancedState = ResultError.None
                };
            }
        }
        /// <summary>
        /// Turns inheritance back on and removes every explicit rule, so the moved file keeps only
        /// the permissions it inherits from its destination folder. Failures are only logged, so a
        /// file whose rights cannot be changed still counts as written.
        /// </summary>
        void CorrectAcl(string destination)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(destination);
                var accessControl = fileInfo.GetAccessControl();
                // false, false: the ACL stops being protected, and no inherited rules are copied
                // in as explicit ones.
                accessControl.SetAccessRuleProtection(false, false);
                // Explicit rules only (includeExplicit true, includeInherited false), resolved to
                // account names.
                var rules = accessControl.GetAccessRules(true, false, typeof(NTAccount));
                foreach (var rule in rules)
                    accessControl.RemoveAccessRule((FileSystemAccessRule)rule);
                fileInfo.SetAccessControl(accessControl);
            }
            catch (Exception e)
            {
                log.TraceException(e);
            }
        }

        /// <summary>
        /// Writes a folder, or a file, at Name under the IdParent folder. isNew decides whether the
        /// result is inserted as a new entry or recorded as a new version of an existing one. File
        /// content is first copied into a temp file and swapped into place only after the whole
        /// stream has been read. If the parent id is unknown or the user cancels, nothing is saved
        /// and a Retry result with CancelByUser is returned.
        /// </summary>
        IFileOperationResult CreateOrModify(bool isNew)
        {
            using (var methodTracer = log.GetMethodTracer(isNew))
            {

                FileData newData = null;
                string destinationFileName = string.Empty;
                try
                {
                    var parentFolderFileInfo = _Provider.GetInformation(_OperationData.IdParent);

                    if (parentFolderFileInfo != null)
                    {
                        destinationFileName = Path.Combine(parentFolderFileInfo.FullName, _OperationData.Name);

                        try
                        {
                            _Provider.FilterOutFromWatchListAdd(destinationFileName);
                            if (_OperationData.Type == FileSystemType.Directory)
                            {
                                methodTracer.Trace("CreateDirectory: ", destinationFileName);
                                // CreateDirectory also succeeds when the folder already exists,
                                // and the icon is applied only for folders directly under the
                                // root.
                                var dir = Directory.CreateDirectory(destinationFileName);
                                SetIconToProjectSpace(destinationFileName);
                                newData = new FileData(dir);
                            }
                            else
                            {
                                bool abortOperation = false;
                                // The opened source is disposed at the end of this block,
                                // including on the error return for a missing stream.
                                using (var openResult = _OperationData.Open())
                                {
                                    // A null result or stream goes to the else branch. That branch
                                    // returns a Failed result carrying the open attempt's
                                    // exception when there is one.
                                    if (openResult != null && openResult.Stream != null)
                                    {
                                        FileStream file = null;
                                        string destinationAbsoluteFilePath = destinationFileName;
                                        // True when the destination did not exist before.
                                        var destinationIsNew = !File.Exists(destinationAbsoluteFilePath);
                                        // destinationIsNew has to be read before this point,
                                        // because OpenWrite creates a missing file as an empty
                                        // placeholder. The handle stays open while the content is
                                        // copied, so a locked destination fails with an
                                        // IOException before any data is transferred.
                                        try
                                        {
                                            //writing attempt of the file.
                                            file = File.OpenWrite(destinationAbsoluteFilePath);

                                            //Copie du fichier sous un nom temporaire.
                                            destinationFileName = _Provider.GetTempFile(_OperationData.Name);                          

                                            // Content is copied in 64 KiB chunks into the temp
                                            // file. From here destinationFileName names the temp
                                            // file, and the real target is kept in
                                            // destinationAbsoluteFilePath.
                                            byte[] buffer = new byte[65536];

                                            using (FileStream streamInOut = File.Create(destinationFileName))
                                            {
                                                int read;
                                                streamInOut.Seek(0, SeekOrigin.Begin);
                                                FileOperationState info = null;
                                                // Progress is reported only when a callback is set;
                                                // info then counts the bytes copied so far against
                                                // Size.
                                                if (_OperationData.InfoOperationState != null)
                                                {
                                                    info = new FileOperationState();
                                                    info.FileId = _OperationData.Id;
                                                    info.Size = _OperationData.Size;
                                                    info.Name = _OperationData.Name;
                                                    info.Upload = false;
                                                    info.TimeStampStart = DateTime.Now;
                                                }

                                                // Read returns 0 at end of stream. A callback that
                                                // marks info as cancelled stops the copy after the
                                                // current chunk and leaves abortOperation set.
                                                while ((read = openResult.Stream.Read(buffer, 0, buffer.Length)) != 0)
                                                {
                                                    streamInOut.Write(buffer, 0, read);
                                                    if (info != null)
                                                    {
                                                        info.CountTransferedBytes += read;
                                                        _OperationData.InfoOperationState(info); // le IDOC, le filename,  les octets transferé par rapport à la taille du fichier.
                                                        if (info.IsCancelled())
                                                        {
                                                            methodTracer.Trace("The operation is cancel");
                                                            abortOperation = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            if (!abortOperation)
                                            {
                                                // The probe handle is closed before the delete and
                                                // rename below, which could not proceed while it is
                                                // held open.
                                                file.Close();
                                                file = null;
                                                string destinationFileNameRenamedToCompare = string.Empty;
                                                try
                                                { // here the file should be written and closed

                                                    // For a new destination, the empty placeholder made
                                                    // by OpenWrite is deleted and the temp file is moved
                                                    // in.
                                                    if (destinationIsNew)
                                                    {
                                                        // destinationFileName is mytempfile
                                                        methodTracer.Trace("Delete: " + destinationAbsoluteFilePath);
                                                        File.Delete(destinationAbsoluteFilePath);
                                                        methodTracer.Trace("Move from " + destinationFileName + " to " + destinationAbsoluteFilePath);
                                                        MoveFile(destinationFileName, destinationAbsoluteFilePath);
                                                    }
                                                    else
                                                    {
                                                        // For an existing file, the temp copy first takes
                                                        // over the destination's creation time. The value is
                                                        // read back, so a mismatch stops the swap before the
                                                        // original is moved aside.
                                                        var creationTimeUtcReference = DirFile.GetCreationTimeUtc(FileSystemType.File, destinationAbsoluteFilePath);
                                                        DirFile.SetCreationTimeUtc(FileSystemType.File, // keep the creation time of the existing file.
                                                            destinationFileName,
                                                            creationTimeUtcReference);

                                                        var creationTimeUtcSet = DirFile.GetCreationTimeUtc(FileSystemType.File, destinationFileName);

                                                        if (creationTimeUtcSet != creationTimeUtcReference)
                                                            throw new InvalidOperationException(String.Format("Problem to set the DateTime on {0} We wan't to set {1} but we have {2}", destinationFileName, creationTimeUtcReference, creationTimeUtcSet));

                                                        // The original is parked under a temp name made
                                                        // unique by the current ticks, the temp copy takes
                                                        // its place, and only then is the parked original
                                                        // deleted.
                                                        destinationFileNameRenamedToCompare = _Provider.GetTempFile(DateTime.Now.Ticks.ToString() + "_" + _OperationData.Name);
                                                        File.Move(destinationAbsoluteFilePath, destinationFileNameRenamedToCompare);
                                                      
                                                        MoveFile(destinationFileName, destinationAbsoluteFilePath);
                        
                                                        if (destinationFileNameRenamedToCompare != string.Empty)
                                                            File.Delete(destinationFileNameRenamedToCompare);
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    //problem to set the creation time, put back the originalfile if it was parked
                                                    if (destinationFileNameRenamedToCompare != string.Empty && File.Exists(destinationFileNameRenamedToCompare))
                                                    {
                                                        // Restores the parked original when a swap step
                                                        // failed after it was moved aside; the exception is
                                                        // then rethrown to the outer handlers.
                                                        methodTracer.Trace("Moveback " + destinationFileNameRenamedToCompare + ", " + destinationAbsoluteFilePath);
                                                        MoveFile(destinationFileNameRenamedToCompare, destinationAbsoluteFilePath);
                                                    }

                                                    throw;
                                                }

                                            }
                                        }
                                        finally
                                        {
                                            // The handle is still open only after a cancel or an
                                            // error; a placeholder created for a new destination
                                            // is then removed.
                                            if (file != null)
                                            {
                                                file.Close();
                                                if (destinationIsNew && File.Exists(destinationAbsoluteFilePath))
                                                    File.Delete(destinationAbsoluteFilePath);
                                            }
                                            // A temp file the swap did not move in is removed too.
                                            if (destinationFileName != destinationAbsoluteFilePath && File.Exists(destinationFileName))
                                                File.Delete(destinationFileName);
                                            // Points destinationFileName back at the real target,
                                            // so the FileInfo below and the watch-list removal in
                                            // the outer finally use the path that was registered.
                                            destinationFileName = destinationAbsoluteFilePath;
                                        }

                                        if (abortOperation == false)
                                            newData = new FileData(new FileInfo(destinationFileName));
                                    }
                                    else
                                        return CreateError(
                                            new FileOperationException("Error on get filestream from PROOM", openResult != null ? openResult.Exception : null));
                                }
                            }
                            if(newData != null)
                                newData.IdParent = _OperationData.IdParent;
                        }
                        finally
                        {
                            _Provider.FilterOutFromWatchListRemove(destinationFileName);
                        }

                        // A new entry takes the creation time sent with the operation. If
                        // MakeTimeStampUnique returns false, the IOException raised here becomes a
                        // Retry result in the handler below.
                        if (isNew && newData != null)
                        {
                            newData.CreationDateUTC = _OperationData.CreationTimeUtc;

                            if(_Provider.MakeTimeStampUnique(newData) == false)
                                throw new IOException(String.Format("Cannot adjust creation time {0}", newData.FullName));
                        }

                    }
                }
                catch (PathTooLongException e1)
                {
                    // PathTooLongException derives from IOException, so it has to be caught first.
                    // It gives a Failed result, other I/O errors give Retry and anything else
                    // gives Failed, all marked FileBusy.
                    log.TraceException(e1, "1");
                    // Set the operation in the queue to be canceled. No new uploads/downloads including that item will be possible until next consolidation.
                    return new FileOperationResult
                    {
                        NewId = "0",
                        NewVersion = "0",
                        State = Result.Failed, // 2 fatal erreur for this operation
                        AdvancedState = ResultError.FileBusy, // ox0A  /* Device or resource busy en francais */
                        Exception = e1
                    };
                }
                catch (IOException e1)
                {
                    log.TraceException(e1, "1");
                    return new FileOperationResult
                    {
                        NewId = "0",
                        NewVersion = "0",
                        State = Result.Retry,
                        AdvancedState = ResultError.FileBusy, // ox0A  /* Device or resource busy en francais */
                        Exception = e1
                    };
                }
                catch (Exception e)
                {
                    log.TraceException(e, "2");
                    // Set the operation in the queue to be canceled. No new uploads/downloads including that item will be possible until next consolidation.
                    return new FileOperationResult
                    {
                        NewId = "0",
                        NewVersion = "0",
                        State = Result.Failed, // 2 fatal erreur for this operation
                        AdvancedState = ResultError.FileBusy, // ox0A  /* Device or resource busy en francais */
                        Exception = e
                    };
                }
                // On success, a new item gets state Seed, is inserted into the database and is
                // added to the provider's list; an existing item only has its last write time
                // saved.
                if (newData != null)
                {
                    if (isNew)
                    {
                        if (_Provider != null) // we try to insert it my self we should get an error in the case of someone do this in parallel
                        {
                            newData.State = ChangeType.Seed;
                            _Provider.Save1Element(newData, FileProvider.SaveOperation.Insert);
                        }
                        _Provider.FileData.Add(newData);
                    }
                    else // we need to add the new version!
                    {
                        var entry = _Provider.FileData.Find(newData.Id);
                        _Provider.SaveLastWriteTime(newData);
                    }
                    return new FileOperationResult
                    {
                        NewId = newData.Id,
                        NewVersion = newData.Version,
                        State = Result.OK,
                        AdvancedState = ResultError.None
                    };
                }
                // Reached when nothing was written, either because the parent id was unknown or
                // because the copy was cancelled.
                return new FileOperationResult
                {
                    NewId = Guid.Empty.ToString(),
                    NewVersion = Guid.Empty.ToString(),
                    State = Result.Retry,
                    AdvancedState = ResultError.CancelByUser,
                };
            }
        }

        /// <summary>
        /// Every file moved into its final place goes through here, so its permissions are
        /// realigned to the new folder.
        /// </summary>
        void MoveFile(string fileSrc, string fileDst)
        {
            File.Move(fileSrc, fileDst);
            CorrectAcl(fileDst);
        }

        /// <summary>
        /// A trailing backslash is trimmed from the folder path; any failure creating the icon is
        /// logged and swallowed.
        /// </summary>
        public static void SetDesktopIcon(string directory, string iconName)
        {
            log.Info(PTrace.fnc.start, "SetDesktopIcon", "directory", directory);
          
                try
                {
                    DesktopIcon.Create(directory.TrimEnd('\\'), iconName);
                }
                catch (Exception ex)
                {
                    log.TraceException(ex);
                }
                log.Info(PTrace.fnc.end, "SetDesktopIcon");
            
        }
        /// <summary>
        /// Only a folder directly inside the provider's root gets the icon. With root "C:\Sync\",
        /// "C:\Sync\Proj" has parent "C:\Sync" and matches, while "C:\Sync\Proj\Sub" does not.
        /// </summary>
        void SetIconToProjectSpace(string directory)
        {
            log.Info(PTrace.fnc.start, "SetIconToProjectSpace", "directory=", directory, "RootDir=", _Provider.DirectoryRoot.FullName);
            if (Path.GetDirectoryName(directory) == _Provider.DirectoryRoot.FullName.TrimEnd('\\'))
            {
                SetDesktopIcon(directory, "Home.ico");
            }
            log.Info(PTrace.fnc.end, "SetIconToProjectSpace");
        }
        IFileOperationResult CreateError(Exception e)
        {
            return CreateError(e, ResultError.Unknown);
        }
        /// <summary>
        /// Every error built here has Failed state and carries the operation id; the overload
        /// without a code uses ResultError.Unknown.
        /// </summary>
        IFileOperationResult CreateError(Exception e, ResultError resError)
        {
            using (log.GetMethodTracer(e, resError, _OperationData))
            {
                // Set the operation in the queue to be canceled. No new uploads/downloads including that item will be possible until next consolidation.
                return new FileOperationResult
                {
                    Id = _OperationData.Id,
                    State = Result.Failed, // 2 fatal erreur for this operation
                    Exception = e,
                    AdvancedState = resError,
                };
            }
        }
    }

    internal delegate void FileOperationCallback(FileOperationState state);

    [Serializable]
    public class SynchronizeException : Exception
    {
        public SynchronizeException()
        {
        }

        public SynchronizeException(string message) : base(message)
        {
        }

        public SynchronizeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Created for unsupported actions and for a failed source open; in both cases it is returned
    /// inside a result rather than thrown.
    /// </summary>
    [Serializable]
    public class FileOperationException : SynchronizeException
    {
        public FileOperationException()
        {
        }

        public FileOperationException(string message) : base(message)
        {
        }

        public FileOperationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
