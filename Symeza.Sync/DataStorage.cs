/*
 * Gives a database viewer access to the sync database through IDataStorage. It offers a fixed set
 * of labelled SQL statements, runs any query or statement it is given, and reports an empty
 * internal state. Each call opens its own connection through the ConnectionHandler.
 */
using Symeza.Sync.Data;
using Symeza.Sync.Trace;
using System.Collections.Generic;
using System.Data;

namespace Symeza.Sync
{
    internal class DataStorage : IDataStorage
    {
        private ConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Maps display labels to SQL text. Some entries are queries for Select, others are updates
        /// for Execute.
        /// </summary>
        private Dictionary<string, string> _Commands = new Dictionary<string, string>();

        internal DataStorage(ConnectionHandler con)
        {
            _ConnectionHandler = con;
            _Commands.Add("Alle", "select * from syncinformation");
            _Commands.Add("Prov 1 geändert", "select * from syncinformation where c_version1 <> c_lastsyncversion1");
            _Commands.Add("Prov 2 geändert", "select * from syncinformation where c_version2 <> c_lastsyncversion2");
            _Commands.Add("Prov 1 versionen gleich setzen", "update syncinformation set c_lastsyncversion1=c_version1");
            _Commands.Add("Prov 2 versionen gleich setzen", "update syncinformation set c_lastsyncversion2=c_version2");
            // Puts rows in state 4 back to 0, which makes them eligible for vw_filestosynchronize
            // again.
            _Commands.Add("Status zurücksetzen", "update syncinformation set i_syncstate=0 where i_syncstate=4");
            _Commands.Add("Operation", "select * from operation order by rowid desc");
            _Commands.Add("OperationSteps", "select * from operationstep order by rowid desc");

        }

        Dictionary<string, string> IDataStorage.Commands
        {
            get
            {                
                return _Commands;
            }
        }

        DataTable IDataStorage.Select(string command)
        {
            using (IDbConnection connection = _ConnectionHandler.Open())
            {
                // The returned DataTable outlives the connection, which is disposed when the using
                // block ends.
                return connection.Select(command);
            }
        }

        bool IDataStorage.Execute(string command)
        {
            // Runs in a transaction. It returns true only when the statement affects at least one
            // row, so a query or an update that matches nothing reports false.
            return _ConnectionHandler.ExecuteTransaction(cmd =>
            {
                cmd.CommandText = command;
                return cmd.ExecuteNonQuery() > 0;
            });
        }

        IEnumerable<object> IDataStorage.GetInternalState()
        {
            // Always empty; this storage exposes no in-memory state.
            return new List<object>();
        }
    }
}
