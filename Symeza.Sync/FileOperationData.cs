/*
 * Describes one file or folder for a file operation: ids, parent id, size, name, type, UTC
 * timestamps and the kind of change. Outside the assembly the properties are read-only, and code
 * inside it fills them in, including SourceId and the Open delegate.
 */
using Symeza.Sync.DataAccess.Interfaces;
using System;

namespace Symeza.Sync
{
    public class FileOperationData : IFileOperationData
    {
        internal String SourceId
        { get; set; }

        public ChangeType Action
        { get; internal set; }

        public string Id
        { get; internal set; }

        public long Size
        { get; internal set; }

        public string IdParent
        { get; internal set; }

        public string Name
        { get; internal set; }

        public FileSystemType Type
        { get; internal set; }

        internal FileOpenDelegate Open
        { get; set; }

        /// <summary>
        /// Calling Open through IFileOperationData passes SourceId to the Open delegate, so both
        /// must be set before the call.
        /// </summary>
        FileOpenResult IFileOperationData.Open()
        {
            return Open(SourceId);
        }

        public DateTime CreationTimeUtc
        { get; internal set; }

        public DateTime LastWriteTimeUtc
        { get; internal set; }

        public Action<FileOperationState> InfoOperationState
        { get; set; }

        public override string ToString()
        { 
            // Placeholders are out of argument order: Action and Type, arguments 6 and 7, lead the
            // text, and SourceId, argument 0, comes after Name.
            return string.Format("FOD-Action: {6}/{7} Name: {1} SRC: {0} ID: {2}, IDP: {3} CUTCE: {4} LUTC: {5}", SourceId, Name, Id, IdParent, CreationTimeUtc, LastWriteTimeUtc, Action, Type);
        }
    }
}
