/*
 * Keeps the synchronizer's state in a SQLite file. Each syncinformation row pairs one item's side
 * 1 and side 2 ids, versions and file states, along with its error state. The operation and
 * operationstep rows log what each sync run did. CreateDatabase builds the first schema, and the
 * Versions list moves it step by step to the per-account layout, where every item row carries
 * u_accessInfoId and is keyed by item and account together. Reads alias columns onto model
 * properties for Dapper, most writes are scoped to one account, and several writes accept a
 * caller's connection so they can share a transaction.
 */
using Dapper;
using Symeza.Sync.DataAccess.Models;
using Symeza.Sync.DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Symeza.Sync.DataAccess
{
    /// <summary>
    /// Every data method assumes the schema left by the last upgrade in Versions. For example,
    /// u_accessInfoId, i_errcode and c_path exist only after versions 6, 4 and 3. The database file
    /// name is handed to the base class, whose Query, QueryList, ExecuteQueries and
    /// ExecuteTransaction helpers the methods here go through.
    /// </summary>
    public class SynchronizerDataService : BaseDataService, ISynchronizerDataService
    {
        #region Constants

        /// <summary>
        /// Column list shared by the operation step queries. It assumes operationstep is aliased as
        /// s and aliases each column to an OperationStep property so Dapper can fill it. d_endtime
        /// and c_path exist only from version 3 on. c_path is left unqualified, which works because
        /// syncinformation, joined in GetOperationStepsByTime, has no column of that name.
        /// </summary>
        private const string OPERATION_STEPS_FIELDS = "s.d_starttime StartTime, s.c_result Result, s.c_para1 Para1, s.c_para2 Para2, s.c_para3 Para3, s.c_para4 Para4, s.c_para5 Para5, s.c_msgid MsgId,\r\n" +
                                                      "s.c_name Name, s.i_action Action, s.i_direction Direction, s.c_resultmessage ResultMessage, s.c_state State, s.u_idsyncinfo IdSyncInfo, s.u_id Id, s.d_endtime EndTime, c_path Path";

        #endregion

        #region Ctors

        /// <summary>
        /// Internal, so instances are created only inside this assembly. The registry handler is
        /// passed on to the base and not used here.
        /// </summary>
        internal SynchronizerDataService(IRegistryHandler registryHandler)
            : base("Synchronizer.db", registryHandler)
        {
        }

        #endregion

        #region IDataService

        /// <summary>
        /// Gets the ordered versions to upgrade.
        /// </summary>
        protected override IReadOnlyCollection<Version> Versions
        {
            // A fresh list is built on every read. Each entry pairs a schema number with the
            // method that moves the previous schema to it, so a new schema change means appending
            // an entry with the next number.
            get
            {
                // Must stay in ascending order. Each upgrade relies on the columns and views left
                // by the one before it; for example, version 5 drops the view that version 2
                // created.
                return new List<Version>
                {
                    new Version(2, UpgradeToVersion2),
                    new Version(3, UpgradeToVersion3),
                    new Version(4, UpgradeToVersion4),
                    new Version(5, UpgradeToVersion5),
                    new Version(6, UpgradeToVersion6)
                };
            }
        }

        #endregion

        #region ISynchronizerDataService

        /// <summary>
        /// Housekeeping that spans all accounts, not one. The first delete drops items whose side 1
        /// and side 2 versions are both 'DELETED'; an item deleted on side 1 only stays. Example:
        /// run with the clock at day 30, the cutoff is day 2. A step started on day 1 is removed
        /// unless some item still points at it as u_lastoperationstep, and a step started on day 3
        /// stays. Kept steps let vw_itemswitherror still show the last step's details.
        /// </summary>
        public void DoStartOperations()
        {
            // All four statements go to ExecuteTransaction in one delegate, so they share one
            // connection and run as one transaction.
            ExecuteTransaction(connection =>
            {
                //Delete records with validity state as DELETED
                connection.Execute("delete from syncinformation where c_version1 = 'DELETED' and c_version2 = c_version1");

                //Delete records with time earlier than 28 days
                connection.Execute("DELETE FROM operationstep WHERE d_starttime < @time and u_id not in (SELECT u_lastoperationstep FROM syncinformation WHERE u_lastoperationstep IS NOT NULL)", new { time = DateTime.Now.AddDays(-28) });
                // Must run after the step cleanup: an operation is removed only once none of its
                // steps remain. Operations that never had any step are removed as well.
                connection.Execute("DELETE FROM operation WHERE u_id NOT IN (SELECT distinct u_idoperation FROM operationstep)");
                // Clears the error state on every account at each start, including i_syncstateorg,
                // which vw_itemswitherror falls back to. Errors therefore do not survive a
                // restart.
                connection.Execute("update syncinformation set i_syncstate=0, i_syncstateorg=0");
            });
            // Runs after the transaction has committed, outside it. Compacting the file is assumed
            // not to run inside an open transaction, so it must stay after the deletes.
            RemoveEmptySpaces();
        }

        /// <summary>
        /// Creates the version 1 schema. Later columns and the per-account key are added only by
        /// the upgrade steps, so a new database is expected to run through every upgrade in turn.
        /// </summary>
        protected override void CreateDatabase(IDbConnection connection)
        {
            // Statements run in array order, so the tables exist before the indexes and views that
            // use them. vw_filestosynchronize lists idle rows (i_syncstate 0) where either side's
            // version differs from its last synced version; vw_fileswithconflict needs both sides
            // to differ. Example: version1 'a' with lastsync1 'a', and version2 'b' with lastsync2
            // 'a', appears in the first view only. The indexes on c_id1 and c_id2 serve the
            // lookups by side id.
            var queries = new[]
            {
                @"create table syncinformation(
u_Id guid not null primary key, 
c_Id1 text not null, 
c_IdParent1 text not null,
c_Name1 text not null,
c_Version1 text not null, 
i_FileState1 int not null, 
c_lastsyncversion1 text not null, 
c_Id2 text not null, 
c_IdParent2 text not null,
c_Name2 text not null,
c_Version2 text not null, 
i_FileState2 int not null, 
c_lastsyncversion2 text not null,
c_lastsyncparentid guid not null, 
b_isFolder bool not null,
c_lastsyncname text not null,
i_Syncstate int not null default 0
)",
                "create index syncinformation_id1_idx on syncinformation(c_id1)",
                "create index syncinformation_id2_idx on syncinformation(c_id2)",
                @"create view vw_filestosynchronize as 
select * from syncinformation where 
i_syncstate=0 and 
((c_lastsyncversion1<>c_version1)  or (c_lastsyncversion2<>c_version2))",
                @"create view vw_fileswithconflict as 
select * from syncinformation where 
i_syncstate=0 and 
c_lastsyncversion1<>c_version1 and c_lastsyncversion2<>c_version2",
                @"create table operation(
u_id guid not null primary key,
d_starttime TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
d_endtime)",
                @"create table operationstep(
u_id guid not null,
u_idoperation guid not null,
i_stepid int not null,
u_idsyncinfo guid not null,
d_starttime TIMESTAMP DEFAULT CURRENT_TIMESTAMP,
c_state text not null,
c_name text not null,
i_direction int not null,
i_action int not null,
c_msgid string not null,
c_para1 text,
c_para2 text,
c_para3 text,
c_para4 text,
c_para5 text,
c_result text,
c_resultmessage text,

PRIMARY KEY(u_id),
FOREIGN KEY(u_idoperation) REFERENCES operation(u_id))"
            };

            // Runs the statements in the array's order on the connection it is given.
            ExecuteQueries(connection, queries);
        }


        /// <summary>
        /// Adds file sizes, the last-step link and the original error state. New columns are
        /// backfilled with 0, and operations with 'Normal', so rows that already exist don't hold
        /// nulls. In SQLite, &amp; binds tighter than =, so i_filestate1 &amp; 4=4 tests the bit
        /// with value 4. vw_itemstoSync1 picks three kinds of row: side 1 has that bit and an id,
        /// side 2 has no id, or a folder has a side 1 id. This first vw_itemswitherror uses an
        /// inner join, so an item whose u_lastoperationstep matches no step is left out.
        /// </summary>
        private void UpgradeToVersion2(IDbConnection connection)
        {
            var queries = new[]
            {
                "alter table syncinformation add column i_filesize1 integer",
                "alter table syncinformation add column i_filesize2 integer",
                "update syncinformation set i_filesize1=0, i_filesize2=0",
                "alter table syncinformation add column u_lastoperationstep guid",
                "alter table syncinformation add column i_syncstateorg int",
                "update syncinformation set i_syncstateorg=0",
                "alter table operation add c_endflag text",
                "update operation set c_endflag='Normal'",
                @"create view vw_itemstoSync1 as select u_id, c_id1  c_id, c_idparent1 c_idparent, c_name1 c_name, i_filesize1 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate1 & 4=4 and c_id1<>'') or c_id2='' or (b_isfolder=1 and c_id1<>'')",
                @"create view vw_itemstoSync2 as select u_id, c_id2  c_id, c_idparent2 c_idparent, c_name2 c_name, i_filesize2 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate2 & 4=4 and c_id2<>'') or c_id1='' or (b_isfolder=1 and c_id2<>'')",
                "create view vw_itemswitherror as select i.u_id, i.c_id1, c_idparent1, c_name1, c_id2, c_idparent2, c_name2, b_isfolder,  " +
                "case when i_syncstate>0 then i_syncstate else i_syncstateorg end as i_syncstate, u_lastoperationstep, d_starttime, c_state, c_name, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5, c_result, c_resultmessage  " +
                "from syncinformation i, operationstep o where (i_syncstate<> 0 or i_syncstateorg <> 0 or b_isfolder=1) and o.u_id=u_lastoperationstep"
            };
            ExecuteQueries(connection, queries);
        }

        /// <summary>
        /// Adds the step end time and path that OPERATION_STEPS_FIELDS reads. Steps written before
        /// this upgrade keep null in both columns.
        /// </summary>
        private void UpgradeToVersion3(IDbConnection connection)
        {
            var queries = new[]
            {
                "alter table operationstep add column d_endtime TIMESTAMP",
                "alter table operationstep add column c_path text",
            };

            ExecuteQueries(connection, queries);
        }

        /// <summary>
        /// Adds the error code and stack trace that InsertOperationStep and
        /// UpdateOperationStepResult write. Older steps get code 0, and their result message is
        /// copied in as the trace.
        /// </summary>
        private void UpgradeToVersion4(IDbConnection connection)
        {
            var queries = new[]
            {
                "alter table operationstep add column c_stacktrace text",
                "alter table operationstep add column i_errcode int",
                "update operationstep set i_errcode=0, c_stacktrace=c_resultmessage"
            };

            ExecuteQueries(connection, queries);
        }

        /// <summary>
        /// SQLite has no statement to change a view, so it is dropped and recreated. The left outer
        /// join keeps items whose last step is unset or gone, with the step columns null. The state
        /// column shows i_syncstate when it is above 0 and i_syncstateorg otherwise; for example, 0
        /// and 3 gives 3.
        /// </summary>
        private void UpgradeToVersion5(IDbConnection connection)
        {
            var queries = new[]
            {
                "DROP VIEW vw_itemswitherror",
                "create view vw_itemswitherror as select i.u_id, i.c_id1, c_idparent1, c_name1, c_id2, c_idparent2, c_name2, b_isfolder,  " +
                "case when i_syncstate>0 then i_syncstate else i_syncstateorg end as i_syncstate, u_lastoperationstep, d_starttime, c_state, c_name, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5, c_result, c_resultmessage " +
                "from syncinformation i left outer join operationstep o on o.u_id=u_lastoperationstep where (i_syncstate<> 0 or i_syncstateorg <> 0 or b_isfolder=1)"
            };

            ExecuteQueries(connection, queries);
        }

        /// <summary>
        /// SQLite can't change a table's primary key in place, so syncinformation is copied aside,
        /// dropped, rebuilt with the key (u_Id, u_accessInfoId) and refilled. After this, the same
        /// u_Id may appear once per account. The INSERT selects columns by position, so its list
        /// must follow the new table's column order, with the account id last. The views are
        /// recreated so they expose u_accessInfoId, which GetItemsToSync filters on and
        /// GetItemsWithError reads.
        /// </summary>
        private void UpgradeToVersion6(IDbConnection connection)
        {
            // Existing rows from before accounts existed are all given the default account. The id
            // is written in upper case, the same form DeleteAccessInfo uses when it matches on
            // u_accessInfoId.
            var defaultAccountId = DefaultAccountId.ToString().ToUpper();
            // ExecuteQueries gets plain strings with no parameters, so the account id is written
            // into the INSERT as a quoted literal.
            var queries = new[]
            {
                "DROP VIEW vw_itemstoSync1",
                "DROP VIEW vw_itemstoSync2",
                "CREATE TABLE temp_syncinformation AS SELECT * FROM syncinformation",
                "DROP TABLE syncinformation",
                "create table syncinformation(\r\n" +
                "u_Id guid not null, \r\n" +
                "c_Id1 text not null, \r\n" +
                "c_IdParent1 text not null,\r\n" +
                "c_Name1 text not null,\r\n" +
                "c_Version1 text not null, \r\n" +
                "i_FileState1 int not null, \r\n" +
                "c_lastsyncversion1 text not null, \r\n" +
                "c_Id2 text not null, \r\n" +
                "c_IdParent2 text not null,\r\n" +
                "c_Name2 text not null,\r\n" +
                "c_Version2 text not null, \r\n" +
                "i_FileState2 int not null, \r\n" +
                "c_lastsyncversion2 text not null,\r\n" +
                "c_lastsyncparentid guid not null, \r\n" +
                "b_isFolder bool not null,\r\n" +
                "c_lastsyncname text not null,\r\n" +
                "i_Syncstate int not null default 0,\r\n" +
                "i_filesize1 integer,\r\n" +
                "i_filesize2 integer,\r\n" +
                "u_lastoperationstep guid,\r\n" +
                "i_syncstateorg int,\r\n" +
                "u_accessInfoId guid not null,\r\n" +
                "PRIMARY KEY(u_Id, u_accessInfoId)\r\n" +
                ")",
                "INSERT INTO syncinformation SELECT u_Id,\r\n" +
                "c_Id1,\r\n" +
                "c_IdParent1,\r\n" +
                "c_Name1,\r\n" +
                "c_Version1,\r\n" +
                "i_FileState1,\r\n" +
                "c_lastsyncversion1,\r\n" +
                "c_Id2,\r\n" +
                "c_IdParent2,\r\n" +
                "c_Name2,\r\n" +
                "c_Version2,\r\n" +
                "i_FileState2,\r\n" +
                "c_lastsyncversion2,\r\n" +
                "c_lastsyncparentid,\r\n" +
                "b_isFolder,\r\n" +
                "c_lastsyncname,\r\n" +
                "i_Syncstate,\r\n" +
                "i_filesize1,\r\n" +
                "i_filesize2,\r\n" +
                "u_lastoperationstep,\r\n" +
                "i_syncstateorg,\r\n" +
                "'" + defaultAccountId + "' as u_accessInfoId \r\n" +
                "FROM temp_syncinformation",
                "DROP TABLE temp_syncinformation",
                "create view vw_itemstoSync1 as select u_id, u_accessInfoId, c_id1  c_id, c_idparent1 c_idparent, c_name1 c_name, i_filesize1 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate1 & 4=4 and c_id1<>'') or c_id2='' or (b_isfolder=1 and c_id1<>'')",
                "create view vw_itemstoSync2 as select u_id, u_accessInfoId, c_id2  c_id, c_idparent2 c_idparent, c_name2 c_name, i_filesize2 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate2 & 4=4 and c_id2<>'') or c_id1='' or (b_isfolder=1 and c_id2<>'')",
                "DROP VIEW vw_itemswitherror",
                "create view vw_itemswitherror as select i.u_id, i.u_accessInfoId, i.c_id1, c_idparent1, c_name1, c_id2, c_idparent2, c_name2, b_isfolder,  " +
                "case when i_syncstate>0 then i_syncstate else i_syncstateorg end as i_syncstate, u_lastoperationstep, d_starttime, c_state, c_name, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5, c_result, c_resultmessage " +
                "from syncinformation i left outer join operationstep o on o.u_id=u_lastoperationstep where (i_syncstate<> 0 or i_syncstateorg <> 0 or b_isfolder=1)"
            };

            ExecuteQueries(connection, queries);
        }

        public IReadOnlyCollection<SyncInformation> GetSyncInformations(Guid? accessInfoId, string condition = "")
        {
            // Each column is aliased to the SyncInformation property that Dapper fills. The list
            // covers every column of the version 6 table.
            var sql = "SELECT u_Id Id,\r\n" +
                      "c_Id1 Id1,\r\n" +
                      "c_IdParent1 IdParent1,\r\n" +
                      "c_Name1 Name1,\r\n" +
                      "c_Version1 Version1,\r\n" +
                      "i_FileState1 FileState1,\r\n" +
                      "c_lastsyncversion1 LastSyncVersion1,\r\n" +
                      "c_Id2 Id2,\r\n" +
                      "c_IdParent2 IdParent2,\r\n" +
                      "c_Name2 Name2,\r\n" +
                      "c_Version2 Version2,\r\n" +
                      "i_FileState2 FileState2,\r\n" +
                      "c_lastsyncversion2 LastSyncVersion2,\r\n" +
                      "c_lastsyncparentid LastSyncParentId,\r\n" +
                      "b_isFolder IsFolder,\r\n" +
                      "c_lastsyncname LastSyncName,\r\n" +
                      "i_Syncstate SyncState,\r\n" +
                      "i_filesize1 FileSize1,\r\n" +
                      "i_filesize2 FileSize2,\r\n" +
                      "u_lastoperationstep LastOperationStep,\r\n" +
                      "i_syncstateorg SyncStateOrg,\r\n" +
                      "u_accessInfoId AccessInfoId\r\n" +
                      "FROM syncinformation";

            // Filters are collected first so that WHERE is written once, and only when there is at
            // least one filter.
            var conditions = new List<string>();
            if (accessInfoId.HasValue)
            {
                conditions.Add("u_accessInfoId = @accessInfoId");
            }
            // The caller's condition is pasted into the SQL as raw text and joined with AND. It
            // may reference only syncinformation columns and can't bind its own parameters beyond
            // @accessInfoId.
            if (!string.IsNullOrEmpty(condition))
            {
                conditions.Add(condition);
            }
            if (conditions.Any())
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }

            // When accessInfoId is null, the parameter is still passed but goes unused, and rows
            // from all accounts are returned.
            return QueryList<SyncInformation>(sql, new {accessInfoId});
        }
     
        /// <summary>
        /// Not scoped to an account. If the same side 1 id exists under several accounts, whichever
        /// row SQLite returns first is used, and the default value comes back when none matches.
        /// Only the id, account, version and state columns are read, so the other properties keep
        /// their defaults.
        /// </summary>
        public SyncInformation GetSyncInformationById1(string id1)
        {
            return Query(connection => connection.QueryFirstOrDefault<SyncInformation>(
                "SELECT u_Id Id, u_accessInfoId AccessInfoId, c_Id1 Id1, c_Id2 Id2, c_Version1 Version1, c_lastsyncversion1 LastSyncVersion1, " +
                "c_Version2 Version2, c_lastsyncversion2 LastSyncVersion2, i_Syncstate SyncState FROM syncinformation WHERE c_id1 = @id1", new { id1 }));
        }

        /// <summary>
        /// Counts the rows of one account that match both side ids, returning 0 when none does.
        /// </summary>
        public int GetSyncInformationCountById1AndId2(string id1, string id2, Guid accessInfoId)
        {
            return Query(connection => connection.QueryFirst<int>("select count(*) from syncinformation where c_id1=@id1 and c_id2=@id2 and u_accessInfoId = @accessInfoId", new {id1, id2, accessInfoId}));
        }
        
        /// <summary>
        /// Each @ name is read from the SyncInformation property of the same name. A second insert
        /// with the same Id and AccessInfoId breaks the composite primary key.
        /// </summary>
        public void InsertSyncInformation(SyncInformation syncInformation, IDbConnection connection)
        {
            // The given connection is passed through, so the insert can join a caller's
            // transaction together with other writes.
            Query(conn => conn.Execute(@"INSERT INTO syncinformation (
                                u_Id,
                                c_Id1,
                                c_IdParent1,
                                c_Name1,
                                c_Version1,
                                i_FileState1,
                                c_lastsyncversion1,
                                c_Id2,
                                c_IdParent2,
                                c_Name2,
                                c_Version2,
                                i_FileState2,
                                c_lastsyncversion2,
                                c_lastsyncparentid,
                                b_isFolder,
                                c_lastsyncname,
                                i_Syncstate,
                                i_filesize1,
                                i_filesize2,
                                u_lastoperationstep,
                                i_syncstateorg,
                                u_accessInfoId
                            )
                            VALUES (
                                @Id,
                                @Id1,
                                @IdParent1,
                                @Name1,
                                @Version1,
                                @FileState1,
                                @LastSyncVersion1,
                                @Id2,
                                @IdParent2,
                                @Name2,
                                @Version2,
                                @FileState2,
                                @LastSyncVersion2,
                                @LastSyncParentId,
                                @IsFolder,
                                @LastSyncName,
                                @SyncState,
                                @FileSize1,
                                @FileSize2,
                                @LastOperationStep,
                                @SyncStateOrg,
                                @AccessInfoId
                            )", syncInformation), connection);
        }

        /// <summary>
        /// Every other column is overwritten, so the object must carry the full current row, not
        /// only the fields that changed.
        /// </summary>
        public int UpdateSyncInformation(SyncInformation syncInformation, IDbConnection connection)
        {
            // u_Id and u_accessInfoId are only used to find the row; they are never changed.
            // Returns the number of rows updated, which is 0 when no row matches that pair.
            return Query(conn => conn.Execute(@"UPDATE syncinformation SET 
       c_Id1 = @Id1,
       c_IdParent1 = @IdParent1,
       c_Name1 = @Name1,
       c_Version1 = @Version1,
       i_FileState1 = @FileState1,
       c_lastsyncversion1 = @LastSyncVersion1,
       c_Id2 = @Id2,
       c_IdParent2 = @IdParent2,
       c_Name2 = @Name2,
       c_Version2 = @Version2,
       i_FileState2 = @FileState2,
       c_lastsyncversion2 = @LastSyncVersion2,
       c_lastsyncparentid = @LastSyncParentId,
       b_isFolder = @IsFolder,
       c_lastsyncname = @LastSyncName,
       i_Syncstate = @SyncState,
       i_filesize1 = @FileSize1,
       i_filesize2 = @FileSize2,
       u_lastoperationstep = @LastOperationStep,
       i_syncstateorg = @SyncStateOrg
 WHERE u_Id = @Id and u_accessInfoId = @AccessInfoId", syncInformation), connection);
        }
     
        /// <summary>
        /// Returns the number of rows removed. Rows of other accounts with the same side 1 id are
        /// left alone.
        /// </summary>
        public int DeleteSyncInformationById1(string id1, Guid accessInfoId, IDbConnection connection)
        {
            return Query(conn => conn.Execute("delete from syncinformation where c_id1=@id1 and u_accessInfoId = @accessInfoId", new { id1, accessInfoId }), connection);
        }
     
        /// <summary>
        /// Here providerIndex is 1-based (1 or 2) and goes straight into the column names. Any
        /// value other than 1 writes the side 2 values into the columns named with that index.
        /// </summary>
        public int ModifySyncProviderData(SyncInformation syncInformation, int providerIndex)
        {
            // Example: providerIndex 2 gives c_name2=@name, c_version2=@version and so on, and
            // providerIndex 1 gives the side 1 columns. Only the six columns of that side change,
            // and the row is found by u_id and account.
            var sql = string.Format("update syncinformation set c_name{0}=@name, c_version{0}=@version, i_filestate{0}=@filestate, c_idparent{0}=@parent, i_filesize{0}=@size, c_lastsyncversion{0}=@lastsyncversion WHERE u_id=@id and u_accessInfoId = @accessInfoId", providerIndex);
            // The parameter names stay the same for both sides; only the values change, taken from
            // side 1 or side 2 to match the columns chosen above.
            var parameters = new DynamicParameters();
            if (providerIndex == 1)
            {
                parameters.Add("@name", syncInformation.Name1);
                parameters.Add("@version", syncInformation.Version1);
                parameters.Add("@filestate", syncInformation.FileState1);
                parameters.Add("@parent", syncInformation.IdParent1);
                parameters.Add("@size", syncInformation.FileSize1);
                parameters.Add("@lastsyncversion", syncInformation.LastSyncVersion1);
            }
            else
            {
                parameters.Add("@name", syncInformation.Name2);
                parameters.Add("@version", syncInformation.Version2);
                parameters.Add("@filestate", syncInformation.FileState2);
                parameters.Add("@parent", syncInformation.IdParent2);
                parameters.Add("@size", syncInformation.FileSize2);
                parameters.Add("@lastsyncversion", syncInformation.LastSyncVersion2);
            }
            // The row key is bound the same way for both sides.
            parameters.Add("@id", syncInformation.Id);
            parameters.Add("@accessInfoId", syncInformation.AccessInfoId);

            return Query(conn => conn.Execute(sql, parameters));
        }
        
        /// <summary>
        /// Only side 1 is checked: rows whose side 1 parent is the literal 'ROOTID' and whose side
        /// 1 version is 'DELETED', the same marker DoStartOperations deletes on.
        /// </summary>
        public IReadOnlyCollection<string> GetDeletedRootIds(Guid accessInfoId)
        {
            return QueryList<string>("SELECT c_id1 FROM syncinformation WHERE c_idParent1='ROOTID' and c_Version1='DELETED' AND u_accessInfoId = @accessInfoId", new { accessInfoId });
        }
        
        /// <summary>
        /// Only Id1 and IdParent1 are read. Ordering by parent puts the rows of one parent next to
        /// each other, the same grouping DeleteDeletedSyncInformations deletes by.
        /// </summary>
        public IReadOnlyCollection<SyncInformation> GetDeletedSyncInformations(Guid accessInfoId)
        {
            return QueryList<SyncInformation>("SELECT c_id1 Id1, c_idParent1 IdParent1 FROM syncinformation WHERE c_version1='DELETED' AND u_accessInfoId = @accessInfoId order by c_idParent1", new { accessInfoId });
        }
     
        public void DeleteDeletedSyncInformations(string idParent1, Guid accessInfoId)
        {
            // Removes every child of the given side 1 parent that is marked deleted on side 1
            // within one account, whatever its side 2 state.
            Query(conn => conn.Execute("delete from syncinformation where c_idparent1=@idParent1 and c_version1='DELETED' and u_accessInfoId = @accessInfoId", new { idParent1, accessInfoId }));
        }
      
        /// <summary>
        /// Here &amp; binds tighter than &gt;, so the test is (i_filestate1 &amp; 8) &gt; 0; for
        /// example, file state 12 matches and 4 does not. Only i_syncstate is reset, so
        /// i_syncstateorg keeps any earlier error for vw_itemswitherror.
        /// </summary>
        public void ResetSyncInformationsState(Guid accessInfoId)
        {
            // Besides state 6, any row whose side 1 file state has bit 8 set is also cleared.
            Query(conn => conn.Execute("update syncinformation set i_syncstate=0 where (i_syncstate=6 or (i_filestate1 & 8 > 0)) AND u_accessInfoId = @accessInfoId", new {accessInfoId}));
        }
     
        public void UpdateSyncInformationVersion(Guid id, int providerIndex, string version, Guid accessInfoId, IDbConnection connection)
        {
            // Here providerIndex is 0-based: 0 writes c_version1 and 1 writes c_version2. This
            // differs from ModifySyncProviderData.
            var sql = $"update syncinformation set c_version{providerIndex + 1} = @version where u_id = @id and u_accessInfoId = @accessInfoId";
            Query(conn => conn.Execute(sql, new { id, version, accessInfoId }), connection);
        }
     
        public void DeleteSyncInformations(IReadOnlyCollection<Guid> ids, Guid accessInfoId, IDbConnection connection)
        {
            // Dapper expands the collection into an IN list. An empty collection is expected to
            // match no rows.
            Query(conn => conn.Execute("delete from syncinformation where u_id in @ids and u_accessInfoId = @accessInfoId", new {ids, accessInfoId}), connection);
        }

        /// <summary>
        /// Only the id is written. d_starttime takes the table default CURRENT_TIMESTAMP, and
        /// d_endtime and c_endflag stay null until UpdateOperationEnd sets them.
        /// </summary>
        public void InsertOperation(Guid id)
        {
            Query(conn => conn.Execute("insert into operation(u_id) values(@id)", new {id}));
        }

        /// <summary>
        /// The row is matched on u_id alone. Result, ResultMessage, ErrCode and StackTrace are read
        /// from the step object.
        /// </summary>
        public void UpdateOperationStepResult(OperationStep operationStep)
        {
            // The end time comes from the database clock, while UpdateOperationEnd takes its end
            // time from the caller.
            Query(conn => conn.Execute("update operationstep set c_result=@Result, c_resultmessage=@ResultMessage, d_endtime=current_timestamp, i_errcode=@ErrCode, c_stacktrace=@StackTrace where u_id=@Id", operationStep));
        }
     
        /// <summary>
        /// The step is tied to its operation through u_idoperation, which references
        /// operation(u_id), and to an item through u_idsyncinfo. GetOperationStepsByTime returns a
        /// step only while its item row still exists.
        /// </summary>
        public void InsertOperationStep(OperationStep operationStep)
        {
            var parameters = new DynamicParameters();
            parameters.Add("$Id", operationStep.Id);
            parameters.Add("$IdOperation", operationStep.IdOperation);
            parameters.Add("$Name", operationStep.Name);
            parameters.Add("$StepId", operationStep.StepId);
            parameters.Add("$IdSyncInfo", operationStep.IdSyncInfo);
            parameters.Add("$State", operationStep.State);
            parameters.Add("$Direction", operationStep.Direction);
            parameters.Add("$Action", operationStep.Action);
            parameters.Add("$MsgId", operationStep.MsgId);
            parameters.Add("$Para1", operationStep.Para1);
            parameters.Add("$Para2", operationStep.Para2);
            parameters.Add("$Para3", operationStep.Para3);
            parameters.Add("$Para4", operationStep.Para4);
            parameters.Add("$Para5", operationStep.Para5);
            parameters.Add("$Path", operationStep.Path);

            // The '$' prefix is also accepted by SQLite for named parameters. New steps start with
            // error code 0 and an empty stack trace, and the start time is taken from the database
            // clock.
            Query(conn => conn.Execute(@"insert into operationstep(u_id, u_idoperation, i_stepid, u_idsyncinfo, c_name, c_state, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5,d_starttime, c_path, i_errcode, c_stacktrace)
values($Id, $IdOperation, $StepId, $IdSyncInfo, $Name, $State, $Direction, $Action, $MsgId, $Para1, $Para2, $Para3, $Para4, $Para5, current_timestamp, $Path, 0, '')", parameters));
        }

        /// <summary>
        /// Sets the end time and end flag the caller gives. Operations logged before version 2 got
        /// 'Normal' as their flag during that upgrade.
        /// </summary>
        public void UpdateOperationEnd(Operation operation)
        {
            Query(conn => conn.Execute("update operation set d_endtime=@EndTime, c_endflag=@EndFlag WHERE u_id=@Id", operation));
        }
     
        /// <summary>
        /// Dapper maps the first column, u_id, to each Guid, and LIMIT 1 stops at the first match.
        /// </summary>
        public bool IsExistsSyncInformationWithPositiveState(Guid accessInfoId)
        {
            // Only existence matters; at most one row is read. Here "positive" means a state above
            // 1, unlike the > 0 used in UpdateSyncInformationPositiveState.
            return QueryList<Guid>("SELECT u_id, u_accessInfoId FROM syncinformation WHERE i_syncstate > 1 AND u_accessInfoId = @accessInfoId LIMIT 1 ", new {accessInfoId}).Any();
        }

        public void ClearDatabases()
        {
            var queries = new[]
            {
                "DELETE FROM syncinformation",
                "DELETE FROM operationstep",
                "DELETE FROM operation"
            };

            // The three deletes run inside Query, not ExecuteTransaction. Steps are deleted before
            // operations to match the foreign key order.
            Query(connection =>
            {
                ExecuteQueries(connection, queries);
                // The true is only a result for Query to return; nothing here reads it.
                return true;
            });
        }
     
        public void UpdateSyncInformationState(Guid id, Guid accessInfoId, int syncState)
        {
            // Both the current and the original state are set, so a later reset of only
            // i_syncstate still leaves the error visible through i_syncstateorg.
            Query(conn => conn.Execute("update syncinformation set i_syncstate=@syncState, i_syncstateorg=@syncState where u_id=@id and u_accessInfoId = @accessInfoId", new { id, syncState, accessInfoId }));
        }
     
        public void UpdateSyncInformationFileState1(Guid id, Guid accessInfoId, int fileState)
        {
            // Replaces the whole side 1 file state value, so the bit 4 read by vw_itemstoSync1 and
            // the bit 8 read by ResetSyncInformationsState are set or cleared together.
            Query(conn => conn.Execute("update syncinformation set i_filestate1=@fileState where u_id=@id and u_accessInfoId = @accessInfoId", new { id, fileState, accessInfoId }));
        }
     
        public void UpdateSyncInformationFileState2(Guid id, Guid accessInfoId, int fileState)
        {
            // Side 2 counterpart; bit 4 here decides whether the item shows in vw_itemstoSync2.
            Query(conn => conn.Execute("update syncinformation set i_filestate2=@fileState where u_id=@id and u_accessInfoId = @accessInfoId", new { id, fileState, accessInfoId }));
        }

        public void UpdateSyncInformationPositiveState(string id, int providerIndex, int syncState, Guid accessInfoId)
        {
            // Also 0-based. Only rows already in a positive state change, so items with no error
            // are not flagged by this call.
            var sql = string.Format("update syncinformation set i_syncstate=@syncState where i_syncstate>0 and c_id{0}=@id and u_accessInfoId = @accessInfoId", providerIndex + 1);
            // Example: providerIndex 1 with id "x" changes only this account's rows whose c_id2 is
            // "x" and whose i_syncstate is above 0. i_syncstateorg is left untouched.
            Query(conn => conn.Execute(sql, new {id, syncState, accessInfoId}));
        }
        
        public void ResetErrors(Guid accessInfoId)
        {
            // The same reset as the last statement of DoStartOperations, limited to one account.
            // Both state columns become 0, so this account's items drop out of vw_itemswitherror
            // unless they are folders.
            Query(conn => conn.Execute("update syncinformation set i_syncstate=0, i_syncstateorg=0 WHERE u_accessInfoId = @accessInfoId", new {accessInfoId}));
        }

        /// <summary>
        /// Columns are aliased to ItemWithError properties. The step columns come back null for
        /// items without a matching last step.
        /// </summary>
        public IReadOnlyCollection<ItemWithError> GetItemsWithError()
        {
            // This covers all accounts; the view includes folders even when they have no error.
            return QueryList<ItemWithError>("SELECT u_id Id, u_accessInfoId AccessInfoId, c_id1 Id1, c_idparent1 IdParent1, c_name1 Name1, c_id2 Id2, c_idparent2 IdParent2, c_name2 Name2,\r\n" +
                                                        "b_isfolder IsFolder, i_syncstate SyncState, u_lastoperationstep Lastoperationstep, d_starttime StartTime, c_state State, c_name Name, i_direction Direction,\r\n" +
                                                        "i_action Action, c_msgid MsgId, c_para1 Para1, c_para2 Para2, c_para3 Para3, c_para4 Para4, c_para5 Para5, c_result Result, c_resultmessage ResultMessage \r\n" +
                                                        "FROM vw_itemsWithError");
        }

        /// <summary>
        /// Returns every step logged for one item, newest first, matching on u_idsyncinfo alone.
        /// AccessInfoId is not selected here, so it keeps its default.
        /// </summary>
        public IReadOnlyCollection<OperationStep> GetOperationStepsByIdSyncInfo(Guid idSyncInfo)
        {
            var sql = string.Format(
                "SELECT {0} " +
                "from operationstep s where u_idsyncinfo=@idSyncInfo order by d_starttime desc",
                OPERATION_STEPS_FIELDS);
            return QueryList<OperationStep>(sql, new {idSyncInfo});
        }
     
        /// <summary>
        /// Both time bounds are inclusive, and steps with the same start time are ordered highest
        /// step id first. If one u_id exists under several accounts, a step joins each of those
        /// rows and is returned once per account.
        /// </summary>
        public IReadOnlyCollection<OperationStep> GetOperationStepsByTime(DateTime fromTime, DateTime toTime)
        {
            // The inner join drops steps whose sync record no longer exists.
            var sql = string.Format(
                "SELECT {0}, i.u_accessInfoId AccessInfoId " +
                "from operationstep s \r\n" +
                "inner join syncinformation i on s.u_idsyncinfo = i.u_id\r\n" +
                "where s.d_starttime >= @fromTime and s.d_starttime <= @toTime order by s.d_starttime desc, s.i_stepid desc",
                OPERATION_STEPS_FIELDS);
            return QueryList<OperationStep>(sql, new {fromTime, toTime});
        }
     
        /// <summary>
        /// Example: providerIndex 1 reads vw_itemstoSync2, whose c_id, c_name and i_size come from
        /// the side 2 columns.
        /// </summary>
        public IReadOnlyCollection<ItemToSync> GetItemsToSync(Guid accessInfoId, int providerIndex)
        {
            // Here providerIndex is 0-based and selects vw_itemstoSync1 or vw_itemstoSync2.
            // Guid.Empty means no account filter, so items from all accounts are returned.
            var sql = string.Format("SELECT u_id Id, u_accessInfoId AccessInfoId, c_id FileId, c_idparent IdParent, c_name Name, i_size Size, b_isfolder IsFolder, i_syncstate SyncState \r\n" +
                                    "FROM vw_itemstoSync{0}", providerIndex + 1);
            if (accessInfoId != Guid.Empty)
            {
                sql += " WHERE u_accessInfoId = @accessInfoId";
                return QueryList<ItemToSync>(sql, new { accessInfoId });
            }
            return QueryList<ItemToSync>(sql);
        }

        /// <summary>
        /// Only syncinformation rows are deleted. Operation and step rows stay until the 28-day
        /// cleanup in DoStartOperations removes them.
        /// </summary>
        public void DeleteAccessInfo(Guid accessInfoId)
        {
            // The account id is bound as an upper-case string to match the form that the version 6
            // upgrade wrote for migrated rows.
            var accessInfoIdStr = accessInfoId.ToString().ToUpper();
            var sql = "delete from syncinformation where u_accessInfoId = @accessInfoIdStr";
            Query(connection => connection.Execute(sql, new { accessInfoIdStr }));
        }

        #endregion
    }
}
