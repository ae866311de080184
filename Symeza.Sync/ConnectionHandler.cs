/*
 * Manages the synchronizer's database file: where it lives, the schema it is created with,
 * step-by-step upgrades of older schemas, and cleanup when it is opened. The overridden members
 * (DatabaseFile, CreateDatabase, UpgradeToNeededVersion, DoStartOperations) supply what this
 * program needs to the base connection class it extends. The database has three tables.
 * syncinformation pairs an item on side 1 with the same item on side 2. operation records sync
 * runs, and operationstep records their single steps. Views built on these tables pick out items
 * to sync, conflicts and errors.
 */
using Symeza.Sync.Data;
using System.Data;
using System.IO;
using System.Diagnostics;
using System;

namespace Symeza.Sync
{
    public class ConnectionHandler : Symeza.Sync.Data.ConnectionHandler
    {                
        /// <summary>
        /// Only sets the directory. The database file is not touched until the base class opens a
        /// connection.
        /// </summary>
        public ConnectionHandler(string configurationDirectory)
        {
            ConfigurationDirectory = configurationDirectory;
        }
        /// <summary>
        /// Factory used inside the assembly. It is the same as calling the public constructor.
        /// </summary>
        internal static ConnectionHandler Create(string configurationDirectory)
        {
            return new ConnectionHandler(configurationDirectory);
        }
        /// <summary>
        /// Set once in the constructor and used to build the database path.
        /// </summary>
        internal string ConfigurationDirectory { get; private set; }
        protected override string DatabaseFile 
        {             
            get 
            { 
                // The database always sits in the configuration directory as Synchronizer.db.
                return Path.Combine(ConfigurationDirectory, "Synchronizer.db");
            }
        }
        /// <summary>
        /// Start cleanup runs only inside a process whose name starts with "Symeza.Sync.Service",
        /// so other tools opening the same file never prune or reset it.
        /// </summary>
        protected override bool DoStartOperations(IDbCommand command)
        {
            if (Process.GetCurrentProcess().ProcessName.StartsWith("Symeza.Sync.Service"))
            {
                //Clean database for deleted items
                command.CommandText = "delete from syncinformation where c_version1 = 'DELETED' and c_version2 = c_version1";
                // Removes pairs whose side 1 version is 'DELETED' and whose side 2 version equals
                // it, so both sides have recorded the deletion.
                command.ExecuteNonQuery();

                //Clear data from days ago
                command.CommandText = "DELETE FROM operationstep WHERE d_starttime < @time and u_id not in (SELECT u_lastoperationstep FROM syncinformation WHERE u_lastoperationstep IS NOT NULL)";
                // The cutoff is 28 days before the local time now. Steps still named as some
                // item's last step are kept even if older, so the error view can still show them.
                command.AddDateTimeParameter("@time", DateTime.Now.AddDays(-28));
                command.ExecuteNonQuery();
                // Removes @time so the statements that follow run with no leftover parameter.
                command.Parameters.Clear();
                // Must follow the step cleanup: operations whose steps were all just deleted are
                // removed here.
                command.CommandText = "DELETE FROM operation WHERE u_id NOT IN (SELECT distinct u_idoperation FROM operationstep)";
                command.ExecuteNonQuery();
                //Set running operations to unkown
                command.CommandText = "update syncinformation set i_syncstate=0, i_syncstateorg=0";
                // Resets every row, not just running ones, so no item keeps a state from an
                // earlier process. Items whose versions differ from the last sync then reappear in
                // vw_filestosynchronize, which only lists rows with i_syncstate=0.
                command.ExecuteNonQuery();
            }
            // Returns true in any process, including the ones that skip cleanup.
            return true;
        }
        /// <summary>
        /// Advances the schema by exactly one version per call and reports the version it reached.
        /// Going from 1 to 5 therefore takes four calls. Any other version, including 5, is left
        /// unchanged and returns true.
        /// </summary>
        protected override bool UpgradeToNeededVersion(IDbCommand command, string currentVersion, out string reachedVersion)
        {
            if (currentVersion == "1")
            {
                reachedVersion = "2";
                return Upgrader.UpgradeToVersion2(command);
            }
            else if (currentVersion == "2")
            {
                reachedVersion = "3";
                return Upgrader.UpgradeToVersion3(command);
            }
            else if (currentVersion == "3")
            {
                reachedVersion = "4";
                return Upgrader.UpgradeToVersion4(command);
            }
            else if (currentVersion == "4")
            {
                reachedVersion = "5";
                return Upgrader.UpgradeToVersion5(command);
            }
            reachedVersion = currentVersion;
            return true;
        }
        internal void ClearDatabases()
        {
            // The using block disposes the connection after the three deletes.
            using (IDbConnection connection = this.Open())
            {
                // Empties the data but keeps tables and views. Steps are deleted before
                // operations, the order their foreign key needs.
                connection.ExecuteCommands("DELETE FROM syncinformation", "DELETE FROM operationstep", "DELETE FROM operation");
            }
        }
        /// <summary>
        /// Base schema of syncinformation. Columns ending in 1 or 2 describe the item on that side,
        /// and the c_lastsync columns hold the state at the last sync. Later columns such as
        /// i_syncstateorg and the file sizes are added by Upgrader.
        /// </summary>
        private const string _CREATE_SYNCINFORMATIONTABLE_ = "create table syncinformation(\r\n" +
"u_Id guid not null primary key, \r\n" +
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
"i_Syncstate int not null default 0\r\n" +
")";
        /// <summary>
        /// Each method takes the schema up by one version using the caller's command. Each returns
        /// true, unless a statement throws.
        /// </summary>
        internal static class Upgrader
        {
            /// <summary>
            /// New columns are filled with 0 or 'Normal' for rows that already exist. The views
            /// list per side what is to be synced: items with the 4 bit set in that side's file
            /// state, items missing on the other side, and folders. vw_itemswitherror joins each
            /// flagged item to its last operation step.
            /// </summary>
            internal static bool UpgradeToVersion2(IDbCommand command)
            {
                command.CommandText = "alter table syncinformation add column i_filesize1 integer";
                command.ExecuteNonQuery();
                command.CommandText = "alter table syncinformation add column i_filesize2 integer";
                command.ExecuteNonQuery();
                command.CommandText = "update syncinformation set i_filesize1=0, i_filesize2=0";
                command.ExecuteNonQuery();
                command.CommandText = "alter table syncinformation add column u_lastoperationstep guid";
                command.ExecuteNonQuery();
                command.CommandText = "alter table syncinformation add column i_syncstateorg int";
                command.ExecuteNonQuery();
                command.CommandText = "update syncinformation set i_syncstateorg=0";
                command.ExecuteNonQuery();
                command.CommandText = "alter table operation add c_endflag text";
                command.ExecuteNonQuery();
                command.CommandText = "update operation set c_endflag='Normal'";
                command.ExecuteNonQuery();

                // The view renames side 1 columns to neutral names (c_id, c_name, i_size), so the
                // side 2 view has the same shape.
                command.CommandText = "create view vw_itemstoSync1 as select u_id, c_id1  c_id, c_idparent1 c_idparent, c_name1 c_name, i_filesize1 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate1 & 4=4 and c_id1<>'') or c_id2='' or (b_isfolder=1 and c_id1<>'')";
                command.ExecuteNonQuery();

                command.CommandText = "create view vw_itemstoSync2 as select u_id, c_id2  c_id, c_idparent2 c_idparent, c_name2 c_name, i_filesize2 i_size , b_isfolder, i_syncstate from syncinformation where (i_filestate2 & 4=4 and c_id2<>'') or c_id1='' or (b_isfolder=1 and c_id2<>'')";
                command.ExecuteNonQuery();

                // This is an inner join, so flagged items with no matching step are left out. It
                // shows i_syncstate when above 0, otherwise i_syncstateorg.
                command.CommandText = "create view vw_itemswitherror as select i.u_id, i.c_id1, c_idparent1, c_name1, c_id2, c_idparent2, c_name2, b_isfolder,  case when i_syncstate>0 then i_syncstate else i_syncstateorg end as i_syncstate, u_lastoperationstep, d_starttime, c_state, c_name, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5, c_result, c_resultmessage  from syncinformation i, operationstep o where (i_syncstate<> 0 or i_syncstateorg <> 0 or b_isfolder=1) and o.u_id=u_lastoperationstep";
                command.ExecuteNonQuery();
                return true;
            }
            internal static bool UpgradeToVersion3(IDbCommand command)
            {
                command.CommandText = "alter table operationstep add column d_endtime TIMESTAMP";
                command.ExecuteNonQuery();
                command.CommandText = "alter table operationstep add column c_path text";
                command.ExecuteNonQuery();
                return true;
            }
            internal static bool UpgradeToVersion4(IDbCommand command)
            {
                command.CommandText = "alter table operationstep add column c_stacktrace text";
                command.ExecuteNonQuery();
                command.CommandText = "alter table operationstep add column i_errcode int";
                command.ExecuteNonQuery();
                // Existing steps get error code 0, and their result message is copied into the new
                // stack trace column.
                command.CommandText = "update operationstep set i_errcode=0, c_stacktrace=c_resultmessage";
                command.ExecuteNonQuery();
                return true;
            }
            internal static bool UpgradeToVersion5(IDbCommand command)
            {
                // The view is dropped and rebuilt because its join changes.
                command.CommandText = "DROP VIEW vw_itemswitherror";
                command.ExecuteNonQuery();
                // With the left outer join, flagged items whose last step is missing or null still
                // appear, with null step columns.
                command.CommandText = "create view vw_itemswitherror as select i.u_id, i.c_id1, c_idparent1, c_name1, c_id2, c_idparent2, c_name2, b_isfolder,  case when i_syncstate>0 then i_syncstate else i_syncstateorg end as i_syncstate, u_lastoperationstep, d_starttime, c_state, c_name, i_direction, i_action, c_msgid, c_para1, c_para2, c_para3, c_para4, c_para5, c_result, c_resultmessage from syncinformation i left outer join operationstep o on o.u_id=u_lastoperationstep where (i_syncstate<> 0 or i_syncstateorg <> 0 or b_isfolder=1)";
                command.ExecuteNonQuery();
                return true;
            }
        }
        protected override bool CreateDatabase(IDbConnection connection, IDbTransaction transaction)
        {
            // Statements run inside the caller's transaction because command.Transaction is set.
            using (IDbCommand command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = _CREATE_SYNCINFORMATIONTABLE_;
                command.ExecuteNonQuery();
                // Lookups by either side's id use these indexes.
                command.CommandText = "create index syncinformation_id1_idx on syncinformation(c_id1)";
                command.ExecuteNonQuery();
                command.CommandText = "create index syncinformation_id2_idx on syncinformation(c_id2)";
                command.ExecuteNonQuery();
                // Lists idle rows (i_syncstate=0) where at least one side changed since the last
                // sync. For example, c_version1='b' with c_lastsyncversion1='a' and side 2
                // unchanged is listed here.
                command.CommandText = "create view vw_filestosynchronize as \r\n" +
"select * from syncinformation where \r\n" +
"i_syncstate=0 and \r\n" +
"((c_lastsyncversion1<>c_version1)  or (c_lastsyncversion2<>c_version2))";
                command.ExecuteNonQuery();
                // Like the view above, but both sides must have changed. The example above is
                // therefore not a conflict.
                command.CommandText = "create view vw_fileswithconflict as \r\n" +
"select * from syncinformation where \r\n" +
"i_syncstate=0 and \r\n" +
"c_lastsyncversion1<>c_version1 and c_lastsyncversion2<>c_version2";

                command.ExecuteNonQuery();
                command.CommandText = "create table operation(\r\n" +
"u_id guid not null primary key,\r\n" +
"d_starttime TIMESTAMP DEFAULT CURRENT_TIMESTAMP,\r\n" +
"d_endtime)\r\n";
                command.ExecuteNonQuery();
                // Each step belongs to one operation through u_idoperation, and u_idsyncinfo names
                // the item it worked on.
                command.CommandText = "create table operationstep(\r\n" +
"u_id guid not null,\r\n" +
"u_idoperation guid not null,\r\n" +
"i_stepid int not null,\r\n" +
"u_idsyncinfo guid not null,\r\n" +
"d_starttime TIMESTAMP DEFAULT CURRENT_TIMESTAMP,\r\n" +
"c_state text not null,\r\n" +
"c_name text not null,\r\n" +
"i_direction int not null,\r\n" +
"i_action int not null,\r\n" +
"c_msgid string not null,\r\n" +
"c_para1 text,\r\n" +
"c_para2 text,\r\n" +
"c_para3 text,\r\n" +
"c_para4 text,\r\n" +
"c_para5 text,\r\n" +
"c_result text,\r\n" +
"c_resultmessage text,\r\n" +
"\r\n" +
"PRIMARY KEY(u_id),\r\n" +
"FOREIGN KEY(u_idoperation) REFERENCES operation(u_id))\r\n";
                command.ExecuteNonQuery();
                return true;
            }

        }
    }
}
