/*
 * One logged step of an Operation (IdOperation), tied to a SyncInformation pair and to an account;
 * it carries direction, action, a message id with five parameters, result, error code, stack trace
 * and path.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class OperationStep
	{
		#region Properties

		public Guid Id { get; set; }

		public Guid IdOperation { get; set; }

		public int StepId { get; set; }

		/// <summary>
		/// GetOperationStepsByIdSyncInfo selects steps on this value.
		/// </summary>
		public Guid IdSyncInfo { get; set; }

		public DateTime StartTime { get; set; }

		public string State { get; set; }

		public string Name { get; set; }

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

		public DateTime? EndTime { get; set; }

		public string Path { get; set; }

		public string StackTrace { get; set; }

		public int ErrCode { get; set; }

		public Guid AccessInfoId { get; set; }

		#endregion
	}
}
