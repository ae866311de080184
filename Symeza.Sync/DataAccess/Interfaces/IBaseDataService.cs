/*
 * Contract shared by the data services below: running an action over a connection, named string
 * values, per-account deletion, pool clearing and database removal.
 */
using System;
using System.Data;

namespace Symeza.Sync.DataAccess.Interfaces
{
	public interface IBaseDataService
	{
		void ExecuteTransaction(Action<IDbConnection> action);

		void DeleteDatabase();

		string DataBaseFullFolder { get; }

		void SaveValue(string name, string val);

		string GetValue(string name);

		int CheckDb();

		void DeleteValue(string name);

		void DeleteAccessInfo(Guid accessInfoId);

		void ClearAllPools();
	}
}
