/*
 * A sync run's start time plus a nullable end time and an end flag, both written through
 * UpdateOperationEnd.
 */
using System;

namespace Symeza.Sync.DataAccess.Models
{
	public class Operation
	{
		#region Properties

		public Guid Id { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime? EndTime { get; set; }

		public string EndFlag { get; set; }

		#endregion
	}
}
