/*
 * Describes an item to create or update, checks its name and normalises three optional dates. The
 * Name setter rejects empty names and names with characters that are invalid for a file, or for a
 * path when IsFolder is set. Setting IsFolder runs that check again on the current name. Each date
 * setter converts non-UTC values to UTC and drops the seconds field, and the getters convert again
 * if a stored value is not UTC. The constructor applies its defaults through those setters.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Symeza.Proteam.Web.Services.REST
{
    [DebuggerDisplay("ID:{ItemId} IsFolder:{IsFolder} Name:{Name}")]
    public class ContentItem
    {
        private string _Name;
        private DateTime? _ValidFrom = DateTime.MinValue;
        private DateTime? _ValidTo = DateTime.MaxValue;
        private DateTime? _ToBeDeletedOn = DateTime.MaxValue;

        public Guid ItemId { get; set; }

        public Guid ParentFolderId { get; set; }

        public override string ToString()
        {
            return string.Format("ID:{0} IsFolder:{1} Name:{2}", ItemId, IsFolder, Name);
        }

        public string Name
        {
            get { return _Name; }
            set {
                // Null and empty names both throw. The check runs before trimming, so a name made
                // only of spaces passes and is stored as an empty string.
                if (string.IsNullOrEmpty(value))
                    throw new Exception("Name cannot be empty");
                // The character set used depends on the current IsFolder value, so a name set
                // before IsFolder is checked against the file rule.
                if (CheckSpecialChars(value))
                    throw new Exception("Invalid characters in name");
                _Name = value.Trim();
            }
        }

        public string Description { get; set; }

        public DateTime CreatedOn { get; set; }

        public long Bytes { get; set; }

        public DateTime? ValidFrom
        {
            // Values stored through the setter are already UTC, so this conversion only applies to
            // a stored value whose Kind is Local or Unspecified.
            get { return _ValidFrom != null && _ValidFrom.Value.Kind != DateTimeKind.Utc ? _ValidFrom.Value.ToUniversalTime() : _ValidFrom; }
            set {
                if (value == null)
                {
                    _ValidFrom = value;
                    return;
                }
                // Local and Unspecified values go through ToUniversalTime, and UTC values are kept
                // as they are.
                _ValidFrom = value != null && value.Value.Kind != DateTimeKind.Utc ? value.Value.ToUniversalTime() : value;
                // Only whole seconds are subtracted, so 10:15:42.500 becomes 10:15:00.500 and the
                // milliseconds stay.
                _ValidFrom = _ValidFrom.Value.AddSeconds(-1 * _ValidFrom.Value.Second); // Remove seconds
            }
        }

        /// <summary>
        /// Uses the same null pass-through, UTC conversion and seconds removal as ValidFrom.
        /// </summary>
        public DateTime? ValidTo
        {
            get { return _ValidTo != null && _ValidTo.Value.Kind != DateTimeKind.Utc ? _ValidTo.Value.ToUniversalTime() : _ValidTo; }
            set
            {
                if (value == null)
                {
                    _ValidTo = value;
                    return;
                }
                _ValidTo = value != null && value.Value.Kind != DateTimeKind.Utc ? value.Value.ToUniversalTime() : value;
                _ValidTo = _ValidTo.Value.AddSeconds(-1 * _ValidTo.Value.Second); // Remove seconds
            }
        }

        /// <summary>
        /// Uses the same null pass-through, UTC conversion and seconds removal as ValidFrom.
        /// </summary>
        public DateTime? ToBeDeletedOn
        {
            get
            {
                return _ToBeDeletedOn != null && _ToBeDeletedOn.Value.Kind != DateTimeKind.Utc
                    ? _ToBeDeletedOn.Value.ToUniversalTime()
                    : _ToBeDeletedOn;
            }
            set
            {
                if (value == null)
                {
                    _ToBeDeletedOn = value;
                    return;
                }
                _ToBeDeletedOn = value != null && value.Value.Kind != DateTimeKind.Utc ? value.Value.ToUniversalTime() : value;
                _ToBeDeletedOn = _ToBeDeletedOn.Value.AddSeconds(-1 * _ToBeDeletedOn.Value.Second); // Remove seconds
            }
        }

        /// <summary>
        /// Public fields that hold the defaults the constructor computes and then assigns to
        /// ValidFrom, ValidTo and ToBeDeletedOn.
        /// </summary>
        public DateTime ValidFromDefaultValue;
        public DateTime ValidToDefaultValue;
        public DateTime ToBeDeletedOnDefaultValue;
        
        private bool _IsFolder;
        public bool IsFolder
        {
            get { return _IsFolder; }
            set
            {
                // The flag is set first because CheckSpecialChars reads IsFolder, so the name is
                // tested against the rule for the new kind of item.
                _IsFolder = value;
                if (CheckSpecialChars(Name))
                    throw new Exception("Invalid characters in name");
            }
        }

        public bool CreateIfExists { get; set; }

        public string ProfileId { get; set; }

        public string ProfileClient { get; set; }

        public ContentItem()
        {
            // Set on the field directly because the Name setter throws on an empty string.
            _Name = string.Empty;
            _ValidFrom = DateTime.MinValue;
            _ValidTo = DateTime.MaxValue;
            _ToBeDeletedOn = DateTime.MaxValue;
            // DateTime.MinValue.Second is 0, so the last AddSeconds changes nothing and the
            // default is ten days and one minute after the UTC-converted minimum.
            ValidFromDefaultValue = DateTime.MinValue.ToUniversalTime().AddDays(10).AddMinutes(1).AddSeconds(-1 * DateTime.MinValue.Second);
            // DateTime.MaxValue.Second is 59, so 59 seconds are taken off the converted maximum.
            ValidToDefaultValue = DateTime.MaxValue.ToUniversalTime().AddSeconds(-1 * DateTime.MaxValue.Second);
            ToBeDeletedOnDefaultValue = DateTime.MaxValue.ToUniversalTime().AddSeconds(-1 * DateTime.MaxValue.Second);
            // Assigned through the setters so the defaults get the same UTC and seconds handling
            // as values set by callers.
            ValidFrom = ValidFromDefaultValue;
            ValidTo = ValidToDefaultValue;
            ToBeDeletedOn = ToBeDeletedOnDefaultValue;
            CreatedOn = DateTime.Now;
            CreateIfExists = true;
            // Runs the name check once with the file rule, and the empty name set above contains
            // no invalid characters, so it passes.
            IsFolder = false;
        }


        private bool CheckSpecialChars(string name)
        {
            // Folders are tested against Path.GetInvalidPathChars and files against
            // Path.GetInvalidFileNameChars, which also contains the '/' separator, so a file name
            // cannot hold '/' while a folder name can.
            if (IsFolder)
                return name.IndexOfAny(Path.GetInvalidPathChars()) != -1;
            else
                return name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1;
        }
    }
}
