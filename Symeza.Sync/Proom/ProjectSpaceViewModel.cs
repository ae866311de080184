/*
 * Presents a project-space record for binding by forwarding each property to the wrapped
 * ProjectSpaceData object. Only the Synchronize setter raises a change notification. Information
 * and LengthString turn the found, locked and length fields into display text.
 */
using Symeza.ViewModel;
using System;
using System.Diagnostics;
using Symeza.Sync.Proom.LocalResources;

namespace Symeza.Sync.Proom
{
	[DebuggerDisplay("Name: {ProjectSpace} MappedName: {MappedName} Synchronize: {Synchronize} Locked: {IsLocked} Found {Found}")]
	public class ProjectSpaceViewModel : ViewModelDataBase
	{
		ProjectSpaceData _ProjectSpace;

		public ProjectSpaceViewModel(ProjectSpaceData data)
		{
			_ProjectSpace = data;
		}

		internal ProjectSpaceData GetData()
		{
			return _ProjectSpace;
		}

		internal Guid Id
		{
			get { return _ProjectSpace.Id; }
			set { _ProjectSpace.Id = value; }
		}

		public bool CanNotSynchronizeChanged
		{
			get { return !CanSynchronize; }
		}
		public bool Synchronize
		{
			get { return _ProjectSpace.Synchronize; }
			set
			{
				if (value != _ProjectSpace.Synchronize)
				{
					_ProjectSpace.Synchronize = value;
				}
				// The notification is raised even when the value did not change.
				OnPropertyChanged("Synchronize");
			}
		}

		public bool CanSynchronize
		{
			get { return _ProjectSpace.CanSynchronize; }
		}

		public bool Found {
			get { return _ProjectSpace.Found; }
			set { _ProjectSpace.Found = value; }

		}


		public string ProjectSpace
		{
			get { return _ProjectSpace.ProjectSpace; }
			internal set { _ProjectSpace.ProjectSpace = value; }
		}

		public string MappedName
		{
			get { return _ProjectSpace.MappedName; }
			internal set { _ProjectSpace.MappedName = value; }
		}

		public bool IsLocked
		{
			get { return _ProjectSpace.IsLocked; }
			internal set { _ProjectSpace.IsLocked = value; }
		}

		public string Information
		{
			get
			{
				// The not-found check comes first, so a record that is both missing and locked
				// shows only the not-found text.
				if (!Found)
					return ConfigurationControlRes.NotSyncNotFound;

				if (IsLocked)
					return ConfigurationControlRes.NotSnycLocked;

				return string.Empty;
			}
		}

		public string LengthString
		{
			get
			{

				// Sizes use 1024-based units. GB and MB values are divided as doubles and rounded
				// by the "##" format, while KB uses integer division, so 5000 bytes gives 4 KB.
				if (!_ProjectSpace.Length.HasValue)
					return null;

				string ret = "0 MB";
				if (_ProjectSpace.Length.Value >= 1073741824)
				{
					double gb = _ProjectSpace.Length.Value / 1073741824.0;
					ret = string.Format("{0:##} GB", gb);
				}
				else if (_ProjectSpace.Length.Value >= 1048576)
				{
					double mb = _ProjectSpace.Length.Value / 1048576.0;
					ret = string.Format("{0:##} MB", mb);
				}
				else if (_ProjectSpace.Length.Value >= 1024)
				{
					long kb = _ProjectSpace.Length.Value / 1024;
					ret = string.Format("{0:##} KB", kb);
				}
				else if (_ProjectSpace.Length.Value > 0)
				{

					// Any positive size below 1024 bytes shows as 1 KB, and zero or negative
					// lengths keep the "0 MB" default.
					if (_ProjectSpace.Length.Value < 1024)
					{
						ret = "1 KB";
					}
				}
				return ret;
			}
		}

		public long? Length { get { return _ProjectSpace.Length; } }

	}
}
