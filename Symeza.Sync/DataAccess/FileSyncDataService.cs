/*
 * Stores sync item records in the SQLite table syncitems, each keyed per account by the item id
 * and an account id, on top of BaseDataService's file, connection and version handling. When
 * CheckDb finds no file, it calls CreateDatabase to build the first schema. It then runs the steps
 * listed in Versions: one adds the path column, and one rebuilds the table with the account column
 * in the primary key. The insert, update, read and delete methods each pass through Query or
 * ExecuteTransaction, which open a connection for the call, log any exception and rethrow it.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Linq;
using Dapper;
using Symeza.Sync.DataAccess.Helpers;

using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;

using System.Diagnostics.CodeAnalysis;


namespace Symeza.Sync.DataAccess
{
    [SuppressMessage("ReSharper", "FormatStringProblem")]
    public class FileSyncDataService : BaseDataService, IFileSyncDataService
    {
        /// <summary>
        /// Each column gets an alias equal to a FileSyncItem property name, which is how Dapper
        /// maps the row without an explicit mapping.
        /// </summary>
        const string SYNC_ITEMS_SELECT = @"SELECT c_Id Id, u_accessInfoId AccessInfoId, c_IdParent IdParent, c_name Name, b_isfolder IsFolder, c_Version Version, 
d_lastchangeutc LastChangeUtc, d_creationdateutc CreationDateUtc, i_state State, c_hashCode HashCode, l_size Size, c_path Path FROM syncitems";

        /// <summary>
        /// The file name is "FileSync" followed by the given name and ".db", for example "abc"
        /// gives "FileSyncabc.db".
        /// </summary>
        internal FileSyncDataService(string databaseName, IRegistryHandler registryHandler):base("FileSync" + databaseName + ".db", registryHandler)
        {

        }
        protected override IReadOnlyCollection<Version> Versions
        {
            // Numbers must run consecutively from 2, because Upgrade looks each step up by the
            // stored version plus one.
            get { return new List<Version>{new Version(2, UpgradeToVersion2), new Version(3, UpgradeToVersion3)}; }
        }

        /// <summary>
        /// Builds the version 1 table, keyed on c_Id alone and with no path or account column.
        /// CheckDb calls it in the same transaction that creates the dictionary table and stores
        /// version 1.
        /// </summary>
        protected override void CreateDatabase(IDbConnection connection)
        {
            var queries = new[]
            {
                @"create table syncitems(
c_Id text not null primary key, 
c_IdParent text not null, 
c_name text not null,
b_isfolder bool not null, 
c_Version text not null, 
d_lastchangeutc text not null,
d_creationdateutc text not null, 
i_state int not null,
c_hashCode text not null, 
l_size bigint not null
)",
                "create index syncitems_id_idx on syncitems(c_Id)"
            };

            // Runs the statements in array order, so the index is created after its table exists.
            // An exception from any statement is rethrown and the later statements do not run.
            ExecuteQueries(connection, queries);
        }

        private void UpgradeToVersion2(IDbConnection connection)
        {
            // The column is added without a type. Existing rows get NULL in it, so the update
            // fills them with an empty string. Version 3 declares c_path not null and copies these
            // values.
            var queries = new[]
            {
                "alter table syncitems add column c_path",
                "update syncitems set c_path=''"
            };

            ExecuteQueries(connection, queries);
        }

        private void UpgradeToVersion3(IDbConnection connection)
        {
            // Upper case so the text written here matches the upper-case form that
            // DeleteAccessInfo uses for this column.
            var defaultAccountId = DefaultAccountId.ToString().ToUpper();
            // SQLite's ALTER TABLE cannot change a primary key, so the rows are copied out, the
            // table is dropped, recreated with a composite key of id and account, and refilled.
            // The copy must come before the drop, or the rows are lost.
            var queries = new[]
            {
                "CREATE TABLE temp_syncitems AS SELECT * FROM syncitems",
                "DROP TABLE syncitems",
                @"create table syncitems(
c_Id text not null, 
c_IdParent text not null, 
c_name text not null,
b_isfolder bool not null, 
c_Version text not null, 
d_lastchangeutc text not null,
d_creationdateutc text not null, 
i_state int not null,
c_hashCode text not null, 
l_size bigint not null,
c_path text not null, 
u_accessInfoId guid not null,

 PRIMARY KEY(c_Id, u_accessInfoId)
)",
                "INSERT INTO syncitems SELECT c_Id, c_IdParent, c_name, b_isfolder, c_Version, d_lastchangeutc, d_creationdateutc, i_state, c_hashCode, l_size, c_path, '" + defaultAccountId + "' as u_accessInfoId FROM temp_syncitems",
                "DROP TABLE temp_syncitems"
            };

            ExecuteQueries(connection, queries);
        }

        /// <summary>
        /// If connection is null, Query opens its own connection. In both cases the connection is
        /// disposed when this call ends.
        /// </summary>
        public int UpdateFileSyncItem(FileSyncItem fileSyncItem, IDbConnection connection)
        {

            // Matches on id and account together, so the same id under another account is left
            // alone. Returns the number of rows changed, 0 when the item is missing.
            return Query(conn => conn.Execute(@"UPDATE syncitems SET 
c_IdParent = @IdParent,
c_name = @Name,
b_isfolder = @IsFolder,
c_Version = @Version,
d_lastchangeutc = @LastChangeUtc,
d_creationdateutc = @CreationDateUtc,
i_state = @State,
c_hashCode = @HashCode,
l_size = @Size,
c_path = @Path
WHERE c_Id = @Id and u_accessInfoId = @AccessInfoId", fileSyncItem), connection);
        }

        /// <summary>
        /// Since version 3, an insert whose id and account pair already exists breaks the primary
        /// key. Query logs the exception and rethrows it, and no row is replaced.
        /// </summary>
        public void InsertFileSyncItem(FileSyncItem fileSyncItem, IDbConnection connection)
        {
            Query(conn => conn.Execute(@"INSERT INTO syncitems (c_Id, u_accessInfoId,  c_IdParent, c_name, b_isfolder, c_Version, d_lastchangeutc, d_creationdateutc, i_state, c_hashCode, l_size, c_path)
VALUES (@Id, @AccessInfoId, @IdParent, @Name, @IsFolder, @Version, @LastChangeUtc, @CreationDateUtc, @State, @HashCode, @Size, @Path)"
, fileSyncItem), connection);
        }

        /// <summary>
        /// Returns every item stored for the account, or an empty collection when the account has
        /// none.
        /// </summary>
        public IReadOnlyCollection<FileSyncItem> GetFileSyncItems(Guid accessInfoId)
        {
            return QueryList<FileSyncItem>(@"SELECT c_Id Id, u_accessInfoId AccessInfoId, c_IdParent IdParent, c_name Name, b_isfolder IsFolder, c_Version Version, 
d_lastchangeutc LastChangeUtc, d_creationdateutc CreationDateUtc, i_state State, c_hashCode HashCode, l_size Size, c_path Path FROM syncitems WHERE u_accessInfoId = @accessInfoId", new { accessInfoId });
        }

        public IReadOnlyCollection<FileSyncItem> GetFileSyncItemsByIdParent(string idParent, Guid accessInfoId)
        {

            // Builds the same column list as SYNC_ITEMS_SELECT, filtered by parent and account. A
            // missing parent gives an empty result, not an error.
            const string sql = "SELECT c_Id Id, u_accessInfoId AccessInfoId, c_IdParent IdParent, c_name Name, b_isfolder IsFolder, c_Version Version, " +
                                 @"
d_lastchangeutc LastChangeUtc, d_creationdateutc CreationDateUtc, i_state State, c_hashCode HashCode, l_size Size, c_path Path FROM syncitems WHERE c_IdParent = @idParent and u_accessInfoId = @accessInfoId";


            return QueryList<FileSyncItem>(sql, new { idParent, accessInfoId });
        }

        public int DeleteFileSyncItems(IReadOnlyCollection<string> ids, Guid accessInfoId)
        {
            // The lambda captures this counter and adds to it, so the caller receives the total of
            // all batches once the transaction has finished.
            var countDeleted = 0;
            ExecuteTransaction(
                connection =>
                {

                    // Ids go in batches of 100, each expanded by Dapper into its own IN list, so
                    // one statement never holds too many parameters. All batches share one
                    // transaction. An empty list deletes nothing and returns 0.
                    var chunks = ids.ToList().Split(100);

                    foreach (var chunk in chunks)
                    {
                        // Execute returns the rows removed by this batch. Ids that were not found
                        // add nothing to the count.
                        countDeleted += connection.Execute("DELETE from syncitems where c_id in @ids and u_accessInfoId = @accessInfoId", new { ids = chunk, accessInfoId });
                    }
                });

            return countDeleted;
        }


        public void DeleteAllFileSyncItems(Guid accessInfoId)
        {
            
            // Removes every row of the account in one statement and reports no count. An account
            // with no rows is not an error.
            Query(conn => conn.Execute(@"DELETE from syncitems WHERE u_accessInfoId = @accessInfoId", new { accessInfoId }));

        }

        /// <summary>
        /// Deletes at most one row, because id and account together form the primary key. A missing
        /// row is ignored without an error.
        /// </summary>
        public void DeleteFileSyncItem(string id, Guid accessInfoId)
        {
            Query(conn => conn.Execute("DELETE from syncitems where c_id=@id and u_accessInfoId = @accessInfoId", new { id, accessInfoId }));
        }

        public void DeleteAccessInfo(Guid accessInfoId)
        {
            // Compares the column with the upper-case text of the guid, the form written by the
            // version 3 upgrade.
            var guidParse = accessInfoId.ToString().ToUpper();
            var sql = "delete from syncitems where u_accessInfoId = @guidParse";
            // Unlike the other deletes, this one passes the account as a string rather than a
            // Guid, so it matches by the stored text.
            Query(connection => connection.Execute(sql, new { guidParse }));
        }


    }
}
