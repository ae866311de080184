using System;

namespace Symeza.Sync
{
    /// <summary>
    /// Progress of one transfer, handed to the synchroniser while it runs; Cancel asks it to stop.
    /// </summary>
    public class FileOperationState
    {
        public string FileId { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        public bool Upload { get; set; }

        public DateTime TimeStampStart { get; set; }

        public long CountTransferedBytes { get; set; }

        public bool Cancel { get; set; }

        public bool IsCancelled()
        {
            return Cancel;
        }
    }
}
