/*
 * Row returned by GetItemsWithError, joining both sides of a SyncInformation pair (ids, parents,
 * names, folder flag, sync state) with fields also found on OperationStep: start time, state,
 * direction, action, message id, five parameters and the result.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class ItemWithError
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid AccessInfoId { get; set; }

		public string Id1 { get; set; }

		public string IdParent1 { get; set; }

		public string Name1 { get; set; }

		public string Id2 { get; set; }

		public string IdParent2 { get; set; }

		public string Name2 { get; set; }

		public bool IsFolder { get; set; }

		public int SyncState { get; set; }

		public DateTime StartTime { get; set; }

		public string State { get; set; }

		public int Direction { get; set; }

		public int Action { get; set; }

		public string MsgId { get; set; }

		public string Para1 { get; set; }

		public string Para2 { get; set; }

		public string Para3 { get; set; }

		public string Para4 { get; set; }

		public string Para5 { get; set; }

		public string Result { get; set; }

		public string ResultMessage { get; set; }

		#endregion
	}
}
