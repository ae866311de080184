using System;

namespace Symeza.Sync
{
	/// <summary>
	/// Contains the information about the synced File or Folder.
	/// </summary>
	public class SynchronizeOperation : System.EventArgs
	{
		/// <summary>
		/// Event data for one synced file or folder, carrying its direction, action and result.
		/// </summary>
		public String Name
        { get; internal set; }

		public SynchronizeDirection Direction
        { get; internal set; }

		public ChangeType Action
        { get; internal set; }

        public string Id
        { get; internal set; }

        /// <summary>
        /// if applicable, written with the translation
        /// </summary>
        public FileSystemType FileType
        { get; internal set; }

		public Result Result
        { get; internal set; }

		public ResultError AdvancedResult
        { get; internal set; }

		public string ErrorMessage
        { get; internal set; }

		public override string ToString()
		{
			return string.Format("{0} {1} {2} {3} {4} {5} {6}", this.Id, this.Name, this.Direction, this.Action, this.Result, this.AdvancedResult, this.ErrorMessage);
		}
	}
}
