using System;
using System.IO;

namespace Symeza.Sync
{
    /// <summary>
    /// An opened content stream, or the exception that prevented opening it.
    /// </summary>
    public class FileOpenResult : IDisposable
    {
        public Stream Stream { get; set; }

        public Exception Exception { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }

    public delegate FileOpenResult FileOpenDelegate(string sourceId);
}
