/*
 * One row of file usage: the action, the person's name and email, an optional date, and the file's
 * name, room, folder path and version number.
 */
using System;

namespace Symeza.Proteam.Web.Services.REST
{
    public class FilteredFileUsage
    {
        public string Action { get; set; }

        public string FullName { get; set; }

        public string Email { get; set; }

        public DateTime? Date { get; set; }

        public string FileName { get; set; }

        public string ProjectRoomName { get; set; }

        public string FileFolderPath { get; set; }

        public int VersionNumber { get; set; }
    }
}
