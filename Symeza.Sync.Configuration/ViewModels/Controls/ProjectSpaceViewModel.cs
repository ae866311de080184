/*
 * Wraps one ProjectSpaceData record for display and selection. Fields are copied once in the
 * constructor, and only Synchronize raises change notification. LengthString and Information build
 * display text from Length, IsFound and IsLocked.
 */
using Symeza.Sync.Proom.LocalResources;
using System;

namespace Symeza.Sync.Configuration.ViewModels.Controls
{
    public class ProjectSpaceViewModel : BaseViewModel
    {
        private bool _synchronize;
        public ProjectSpaceViewModel(ProjectSpaceData data)
        {
            ProjectSpace = data.ProjectSpace;
            MappedName = data.MappedName;
            IsLocked = data.IsLocked;
            IsFound = data.Found;
            Length = data.Length;
            Synchronize = data.Synchronize;
            Id = data.Id;
            ClientId = data.ClientId;
            ClientName = data.ClientName;
        }

        /// <summary>
        /// Notifies on every set, which lets the owning control view model recount selections and
        /// recheck HasChanges.
        /// </summary>
        public bool Synchronize
        {
            get { return _synchronize; }
            set
            {
                _synchronize = value;
                OnPropertyChanged(nameof(Synchronize));
            }
        }
        public string ProjectSpace { get; set; }

        public string MappedName { get; set; }
        public bool IsLocked { get; set; }

        public long? Length { get; set; }
        public string ClientName { get; set; }
        public Guid ClientId { get; set; }
        public bool IsFound { get; set; }
        public Guid Id { get; set; }

        public string LengthString
        {
            get
            {
                if (!Length.HasValue)
                {
                    return null;
                }

                // GB and MB values round to whole numbers with the ## format, so 2.7 GB shows as
                // "3 GB". KB uses integer division, so 1536 bytes shows as "1 KB".
                if (Length.Value >= 1024 * 1024 * 1024)
                {
                    return $"{Length.Value / (1024.0 * 1024.0 * 1024.0):##} GB";
                }

                if (Length.Value >= 1024 * 1024)
                {
                    return $"{Length.Value / (1024.0 * 1024.0):##} MB";
                }

                if (Length.Value >= 1024)
                {
                    return $"{Length.Value / 1024} KB";
                }

                // Sizes from 1 to 1023 bytes show as "1 KB". Zero or a negative length falls
                // through to "0 MB".
                if (Length.Value > 0 && Length < 1024)
                {
                    return "1 KB";
                }

                return "0 MB";
            }
        }

        public string Information
        {
            get
            {
                // A space that was not found takes precedence over a locked one; otherwise the
                // text is empty.
                if (!IsFound)
                {
                    return ConfigurationControlRes.NotSyncNotFound;
                }

                if (IsLocked)
                {
                    return ConfigurationControlRes.NotSnycLocked;
                }

                return string.Empty;
            }
        }
    }
}
