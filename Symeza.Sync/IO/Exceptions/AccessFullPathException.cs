/*
 * Wraps a PathTooLongException, adding the directory and file names to its message and keeping the
 * directory as a property.
 */
namespace Symeza.Sync.IO.Exceptions {
    using System.IO;
    using Exception = System.Exception;

    public class AccessFullPathException : Exception
    {
        public string DirectoryName
        {
            get;
        }

        /// <summary>
        /// The inner exception must not be null, since its Message is read.
        /// </summary>
        public AccessFullPathException(string directoryName, string fileName, PathTooLongException innerException)
            : base($"{innerException.Message}\nDirectory: {directoryName}\nFile: {fileName}", innerException)
        {
            DirectoryName = directoryName;
        }
    }
}
