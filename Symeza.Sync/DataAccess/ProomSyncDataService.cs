/*
 * Stores sync state for the synchronising client in a SQLite database named proomsync.db: accounts
 * (accessinfo), their project spaces (projectspace) and the per-account file tree (syncitems).
 * Methods build SQL and run it through the base class helpers Query, QueryList, ExecuteTransaction
 * and ExecuteQueries, most of them with Dapper mapping column aliases onto model properties.
 * Several methods take an optional connection and pass it on, so callers can group them on one
 * connection. CreateDatabase builds the first schema, and the Versions list ties each later schema
 * number to an upgrade method. Version 4 moved every table to a per-account key.
 */
using Dapper;
using Symeza.Sync.DataAccess.Helpers;
using Symeza.Sync.DataAccess.Interfaces;
using Symeza.Sync.DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Symeza.Sync.DataAccess
{
    public class ProomSyncDataService : BaseDataService, IProomSyncDataService
    {
        /// <summary>
        /// Used only once, as the value stored under MaxFileSizeSynchronized during the version 2
        /// upgrade; version 4 then reads that stored value into i_maxFileSize of the migrated
        /// account.
        /// </summary>
        private const int MAX_FILE_SIZE_TO_SYNCHRONIZE = 10;
        /// <summary>
        /// Aliases each column to the SyncItem property Dapper fills. StateIsUnknown is always read
        /// as the constant 0, whatever b_stateisunknown holds. The query ends on the account filter
        /// so callers can append " AND ..." conditions.
        /// </summary>
        private const string SQL_GET_SYNC_ITEMS = @"SELECT u_id Id,
    u_parentid ParentId,
    b_isfolder IsFolder,
    c_name Name,
    i_length Length,
    d_createon CreateOn,
    d_modifiedon ModifiedOn,
    b_candelete CanDelete,
    b_canrename CanRename,
    b_isreadonly IsReadonly,
    b_cancreatefile CanCreateFile,
    b_canmove CanMove,
    b_cancreatefolder CanCreateFolder,
    i_changestate ChangeState,
    c_proomversion ProomVersion,
    i_version Version,
    0 StateIsUnknown,
    i_restapierror RestApiError,
    u_accessInfoId AccessInfoId
FROM syncitems WHERE u_accessInfoId = @accessInfoId";

        /// <summary>
        /// Passes the database file name and the registry handler to the base class.
        /// </summary>
        internal ProomSyncDataService(IRegistryHandler registryHandler) : base("proomsync.db", registryHandler)
        {
            
        }

        /// <summary>
        /// Reads every account with no filter. ToList materialises the rows inside the Query
        /// callback, before the connection is handed back.
        /// </summary>
        public IReadOnlyCollection<AccessInfo> GetAccessInfos(IDbConnection connection = null)
        {
            return Query(
                conn => conn
                    .Query<AccessInfo>("SELECT u_id Id, c_uri Uri, c_username UserName, c_password Password, c_locale Locale, c_name Name, u_memberid MemberId, i_maxFileSize MaxFileSize, b_isEnabled IsEnabled FROM accessinfo ")
                    .ToList(),
                connection);
        }

        /// <summary>
        /// Runs inside one ExecuteTransaction call. An empty id marks an account not yet stored: it
        /// gets a fresh id, written onto the caller's object, so the caller sees it afterwards.
        /// Each project space is then stamped with that id and upserted. Example: a new account
        /// with two project spaces gives one insert, then both spaces carrying the new id.
        /// </summary>
        public void InsertOrUpdateAccessInfo(AccessInfo accessInfo, IReadOnlyCollection<ProjectSpace> projectSpaces)
        {
            ExecuteTransaction(connection =>
            {
                if (accessInfo.Id == Guid.Empty)
                {
                    accessInfo.Id = Guid.NewGuid();
                    InsertAccessInfo(accessInfo, connection);
                }
                else
                {
                    UpdateAccessInfo(accessInfo, connection);
                }

                projectSpaces.ToList().ForEach(x =>
                {
                    x.AccessInfoId = accessInfo.Id;
                    UpdateProjectSpace(x, connection);
                });
            });
        }

        /// <summary>
        /// Runs the private overload through Query, outside any transaction. The true result only
        /// satisfies Query's need for a return value. Project spaces are left untouched.
        /// </summary>
        public void UpdateAccessInfo(AccessInfo accessInfo)
        {
            Query<bool>(conn =>
            {
                UpdateAccessInfo(accessInfo, conn);
                return true;
            });
        }

        /// <summary>
        /// Unlike InsertOrUpdateAccessInfo, this does not assign an id, so the caller must set
        /// accessInfo.Id before calling.
        /// </summary>
        public void InsertAccessInfo(AccessInfo accessInfo)
        {
            Query<bool>(conn =>
            {
                InsertAccessInfo(accessInfo, conn);
                return true;
            });
        }

        /// <summary>
        /// Deletes the account's sync items, then its project spaces, then the account row.
        /// Children go first because projectspace.u_accessInfoId references accessinfo in the
        /// version 4 schema. The id is written in upper case, the same form UpgradeToVersion4 uses
        /// for the default account.
        /// </summary>
        public void DeleteAccessInfo(Guid accessInfoId)
        {
            var idString = accessInfoId.ToString().ToUpper();
            var queries = new[]
            {
                $"delete from syncitems where u_accessInfoId = '{idString}'",
                $"delete from projectspace where u_accessInfoId = '{idString}'",
                $"delete from accessinfo where u_id = '{idString}'"
            };

            ExecuteTransaction(conn => ExecuteQueries(conn, queries));
        }

        /// <summary>
        /// Rewrites the connection and identity fields only. i_maxFileSize and b_isEnabled have
        /// their own update methods. An unknown id updates zero rows and raises no error, because
        /// the affected count is ignored.
        /// </summary>
        private void UpdateAccessInfo(AccessInfo accessInfo, IDbConnection connection)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Uri", accessInfo.Uri);
            parameters.Add("@UserName", accessInfo.UserName);
            parameters.Add("@Password", accessInfo.Password);
            parameters.Add("@Locale", accessInfo.Locale);
            parameters.Add("@Name", accessInfo.Name);
            parameters.Add("@Memberid", accessInfo.MemberId);
            parameters.Add("@Id", accessInfo.Id);

            string updateCommand = @"UPDATE accessinfo SET
c_uri = $Uri,
c_username = $UserName,
c_password = $Password,
c_locale = $Locale,
c_name = $Name,
u_memberid = $Memberid
WHERE u_id = $Id";

            connection.Execute(updateCommand, parameters);
        }

        /// <summary>
        /// Changes only the enabled flag of the one account row.
        /// </summary>
        public void UpdateAccessInfoIsEnabled(Guid id, bool isEnabled)
        {
            Query(connection =>
            {
                return connection.Execute(@"update accessinfo set b_isEnabled=@isEnabled where u_id=@id",
                    new
                    {
                        id,
                        isEnabled,
                    });
            });
        }

        /// <summary>
        /// Sets the account's size limit and upserts the given project spaces in one transaction.
        /// Spaces missing from the list are not removed. A null maxFileSize is stored as NULL.
        /// </summary>
        public void UpdateProjectSpaces(Guid id, int? maxFileSize, IReadOnlyCollection<ProjectSpace> projectSpaces)
        {
            ExecuteTransaction(conn =>
            {
                UpdateAccessInfoMaxFileSize(id, maxFileSize, conn);
                projectSpaces.ToList().ForEach(x=>
                {
                    x.AccessInfoId = id;
                    UpdateProjectSpace(x, conn);
                });
            });
        }


        private void UpdateAccessInfoMaxFileSize(Guid id, int? maxFileSize, IDbConnection connection)
        {
            const string updateCommand = "UPDATE accessinfo SET i_maxFileSize = @maxFileSize WHERE u_id = @id";
            connection.Execute(updateCommand, new{id, maxFileSize});
        }

        /// <summary>
        /// b_isEnabled is written as the literal 1, so every newly inserted account starts enabled.
        /// i_maxFileSize comes from the model and may be null.
        /// </summary>
        private void InsertAccessInfo(AccessInfo accessInfo, IDbConnection connection)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", accessInfo.Id);
            parameters.Add("@Uri", accessInfo.Uri);
            parameters.Add("@UserName", accessInfo.UserName);
            parameters.Add("@Password", accessInfo.Password);
            parameters.Add("@Locale", accessInfo.Locale);
            parameters.Add("@Name", accessInfo.Name);
            parameters.Add("@Memberid", accessInfo.MemberId);
            parameters.Add("@MaxFileSize", accessInfo.MaxFileSize);

            connection.Execute(
                "insert into accessinfo(u_id, c_uri, c_username, c_password, c_locale, c_name, u_memberid, i_maxFileSize, b_isEnabled) values ($Id, $Uri, $UserName, $Password, $Locale, $Name, $Memberid, $MaxFileSize, 1)",
                parameters);
        }

        /// <summary>
        /// Each entry pairs a schema number with the method that migrates to it. Later steps rely
        /// on earlier ones: version 4 copies syncitems.i_restapierror, added in version 2, and
        /// projectspace.i_length, added in version 3.
        /// </summary>
        protected override IReadOnlyCollection<Version> Versions => new List<Version>()
        {
            new Version(2, UpgradeToVersion2),
            new Version(3, UpgradeToVersion3),
            new Version(4, UpgradeToVersion4),
        };

        /// <summary>
        /// Builds the first schema. The root row names itself as its own parent, so the not-null
        /// self reference on u_parentid holds for it. This accessinfo table has no id column; rows
        /// are told apart by c_state, which version 4 reads.
        /// </summary>
        protected override void CreateDatabase(IDbConnection connection)
        {
            var commands = new string[]
            {
                @"create table syncitems(
u_id guid not null primary key,
u_parentid guid not null REFERENCES syncitems(u_id) ON DELETE cascade, 
b_isfolder bool not null, 
c_name text not null, 
i_length bigint not null default 0, 
d_createon datetime not null, 
d_modifiedon datetime not null, 
b_candelete bool not null, 
b_canrename bool not null, 
b_isreadonly bool not null,
b_cancreatefile bool not null, 
b_canmove bool not null, 
b_cancreatefolder bool not null, 
i_changestate int not null, 
c_proomversion guid not null,
i_version int not null,
b_stateisunknown bool not null
)", @"INSERT INTO syncitems (
      u_id,
      u_parentid,
      b_isfolder,
      c_name,
      i_length,
      d_createon,
      d_modifiedon,
      b_candelete,
      b_canrename,
      b_isreadonly,
      b_cancreatefile,
      b_canmove,
      b_cancreatefolder,
      i_changestate,
      c_proomversion,
      i_version,
      b_stateisunknown
  )
  VALUES (
      '00000000-0000-0000-0000-000000000000',
      '00000000-0000-0000-0000-000000000000',
      0,
      'ROOT',
      0,
      date('now'),
      date('now'),
      0,
      0,
      0,
      0,
      0,
      0,
      0,
      '00000000-0000-0000-0000-000000000000',
      0,
      0
  )",
                @"create table accessinfo(
c_uri text not null,
c_username text not null,
c_password text not null,
c_locale text not null,
c_state text not null,
u_memberid guid
)"
            };

            ExecuteQueries(connection, commands);
        }

        /// <summary>
        /// Creates one project space for each direct child of the root. The root is excluded
        /// explicitly because it is its own parent. The mapped and new names start as the item
        /// name, and each space starts synchronised, unlocked and found. Existing items get
        /// i_restapierror = 0 so the new column holds no NULLs.
        /// </summary>
        private void UpgradeToVersion2(IDbConnection connection)
        {
            var commands = new string[] {
                @"create table projectspace(
u_id guid not null,
c_Name text not null,
c_MappedName text not null,
c_MappedNewName text,
b_synchronize bool not null,
b_locked bool not null,
b_found bool not null,

PRIMARY KEY(u_id))",
                @"insert into projectspace(u_id, c_name, c_mappedname, c_mappednewname, b_synchronize, b_locked, b_found)
select u_id, c_name, c_name, c_name, 1, 0, 1 from syncitems where u_parentid='00000000-0000-0000-0000-000000000000' and u_id<>'00000000-0000-0000-0000-000000000000'",
                "alter table syncitems add i_restapierror int",
                "update syncitems set i_restapierror=0",
            };

            ExecuteQueries(connection, commands);

            SaveValue("MaxFileSizeSynchronized", MAX_FILE_SIZE_TO_SYNCHRONIZE.ToString(), connection);
        }

        /// <summary>
        /// A SqliteException is ignored, such as the one raised when i_length already exists, so
        /// the step still completes on a database that has the column.
        /// </summary>
        private void UpgradeToVersion3(IDbConnection connection)
        {
            try
            {
                connection.Execute(@"ALTER TABLE projectspace ADD COLUMN i_length INTEGER NULL");
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                
            }
        }

        /// <summary>
        /// SQLite's ALTER TABLE cannot add a primary key or foreign key, so each table is copied to
        /// a temp table, dropped, recreated and refilled. accessinfo is rebuilt first because the
        /// new projectspace references it. Only one 'current' account row survives; it gets
        /// DefaultAccountId, the name DefaultAccount and enabled = 1. Every project space and sync
        /// item is assigned to that account. The new syncitems drops the self reference and its
        /// cascade, and keys rows by (u_id, u_accessInfoId).
        /// </summary>
        private void UpgradeToVersion4(IDbConnection connection)
        {
            var maxFileSizeValue = GetValue("MaxFileSizeSynchronized", connection);
            // A non-integer stored value becomes the SQL literal null. Example: "10" puts 10 into
            // i_maxFileSize, while a missing value or "abc" leaves it NULL.
            var maxFileSize = int.TryParse(maxFileSizeValue, out var sizeValue) ? sizeValue.ToString() : "null";
            // Upper case keeps all three copied tables using the same text for the default account
            // id.
            var defaultAccountId = DefaultAccountId.ToString().ToUpper();
            var commands = new string[]
            {
                //rescue accountinfo
                $"CREATE TABLE temp_accessinfo AS SELECT * FROM accessinfo WHERE c_state = 'current' LIMIT 1",
                "DROP TABLE accessinfo",
                @"CREATE TABLE accessinfo(
    u_id guid,
    c_uri text not null,
    c_username text not null,
    c_password text not null,
    c_locale text not null,
    u_memberid guid,
    c_name text not null,
    i_maxFileSize int null,
    b_isEnabled bool,
    PRIMARY KEY(u_id)
)",
                $"INSERT INTO accessinfo SELECT '{defaultAccountId}' u_id, c_uri, c_username, c_password, c_locale, u_memberid, 'DefaultAccount' as c_name, {maxFileSize} as i_maxFileSize, 1 FROM temp_accessinfo",
                "DROP TABLE temp_accessinfo",
                //rescue project space
                "CREATE TABLE temp_projectspace AS SELECT * FROM projectspace",
                "DROP TABLE projectspace",
                @"CREATE TABLE projectspace(
    u_id guid not null,
    c_Name text not null,
    c_MappedName text not null,
    c_MappedNewName text,
    b_synchronize bool not null,
    b_locked bool not null,
    b_found bool not null,
    i_length integer null,
    u_accessInfoId guid not null,

    PRIMARY KEY(u_id, u_accessInfoId),
    FOREIGN KEY(u_accessInfoId) REFERENCES accessinfo(u_id)
)",
                $"INSERT INTO projectspace select u_id, c_Name, c_MappedName, c_MappedNewName, b_synchronize, b_locked, b_found, i_length, '{defaultAccountId}' as u_accessInfoId FROM temp_projectspace",
                "DROP TABLE temp_projectspace",
                //rescue project items
                "CREATE TABLE temp_syncitems AS SELECT * FROM syncitems",
                "DROP TABLE syncitems",
                @"create table syncitems(
u_id guid not null,
u_parentid guid not null, 
b_isfolder bool not null, 
c_name text not null, 
i_length bigint not null default 0, 
d_createon datetime not null, 
d_modifiedon datetime not null, 
b_candelete bool not null, 
b_canrename bool not null, 
b_isreadonly bool not null,
b_cancreatefile bool not null, 
b_canmove bool not null, 
b_cancreatefolder bool not null, 
i_changestate int not null, 
c_proomversion guid not null,
i_version int not null,
b_stateisunknown bool not null,
i_restapierror int,
u_accessInfoId guid not null,
PRIMARY KEY(u_id, u_accessInfoId)
)",
                $@"INSERT INTO syncitems select u_id, u_parentid, b_isfolder, c_name, i_length, d_createon, d_modifiedon, 
b_candelete, b_canrename, b_isreadonly, b_cancreatefile, b_canmove, b_cancreatefolder, i_changestate, c_proomversion,
i_version, b_stateisunknown, i_restapierror, '{defaultAccountId}' as u_accessInfoId FROM temp_syncitems",
                "DROP TABLE temp_syncitems"
            };

            ExecuteQueries(connection, commands);
        }

        /// <summary>
        /// Parameters come from SyncItem's properties by name. b_stateisunknown is always inserted
        /// as 0, and the optional connection is passed on to Query.
        /// </summary>
        public void InsertSyncItem(SyncItem syncItem, IDbConnection connection)
        {
            Query(conn =>
                conn.Execute(
                    @"INSERT INTO syncitems(u_id, u_parentid, b_isfolder, c_name, i_length, d_createon, d_modifiedon, b_candelete, b_isreadonly, b_cancreatefile, b_canmove, b_cancreatefolder, i_changestate, i_version, b_canrename, b_stateisunknown,c_proomversion, i_restapierror, u_accessInfoId)
VALUES(@Id, @ParentId, @IsFolder, @Name, @Length, @CreateOn, @ModifiedOn, @CanDelete, @IsReadonly, @CanCreateFile, @CanMove, @CanCreateFolder, @ChangeState, @Version, @CanRename, 0, @ProomVersion, @RestApiError, @AccessInfoId)",
                    syncItem), connection);
        }

        /// <summary>
        /// Matches on both id and account, since the version 4 key is the pair. A missing row
        /// updates nothing and is not inserted. b_stateisunknown is reset to 0 on every update.
        /// </summary>
        public void UpdateSyncItem(SyncItem syncItem, IDbConnection connection)
        {
            Query(conn => conn.Execute(
                @"UPDATE syncitems set u_parentid=@ParentId, b_isfolder=@IsFolder, c_name=@Name, i_length=@Length, d_createon=@CreateOn, d_modifiedon=@ModifiedOn, b_candelete=@CanDelete, b_isreadonly=@IsReadonly, 
b_cancreatefile=@CanCreateFile, b_canmove=@CanMove, b_cancreatefolder=@CanCreateFolder, i_changestate=@ChangeState, i_version=@Version, b_canrename=@CanRename, b_stateisunknown=0, c_proomversion=@ProomVersion,
i_restapierror=@RestApiError WHERE u_id=@Id AND u_accessInfoId = @AccessInfoId", syncItem), connection);
        }

        public void DeleteSyncItems(IReadOnlyCollection<Guid> ids, Guid accessInfoId, IDbConnection connection)
        {
            foreach (var splitItems in ids.ToList().Split(100))
            {
                Query(conn => conn.Execute(
                        @"DELETE FROM syncitems WHERE u_id in @ids AND u_accessInfoId = @accessInfoId",
                        new { ids = splitItems, accessInfoId }), connection);
            }
        }

        /// <summary>
        /// Takes no connection argument, so it runs through Query with no caller-supplied
        /// connection.
        /// </summary>
        public void UpdateSyncItemChangeState(Guid id, Guid accessInfoId, int changeState)
        {
            Query(conn => conn.Execute("update syncitems set i_changestate=@changeState WHERE u_id=@id AND u_accessInfoId = @accessInfoId",
                new { id, accessInfoId, changeState }));
        }

        public void DeleteSyncItem(Guid id, Guid accessInfoId)
        {
            Query(conn => conn.Execute("delete from syncitems where u_id=@id AND u_accessInfoId = @accessInfoId",
                new { id, accessInfoId }));
        }

        /// <summary>
        /// AccessInfoId is not selected, so the returned objects leave it unset.
        /// InsertOrUpdateAccessInfo and UpdateProjectSpaces restamp it before upserting.
        /// </summary>
        public IReadOnlyCollection<ProjectSpace> GetProjectSpaces(Guid accessInfoId)
        {
            return QueryList<ProjectSpace>(
                @"SELECT u_id Id, c_Name Name, c_MappedName MappedName, c_MappedNewName MappedNewName, b_synchronize Synchronize,
b_locked Locked, b_Found Found, i_length Length 
FROM projectspace WHERE u_accessInfoId = @accessInfoId",
                new { accessInfoId });
        }

        /// <summary>
        /// Guid.Parse throws FormatException when id is not a valid Guid string.
        /// </summary>
        public void UpdateProjectSpaceMappedName(string id, string mappedName)
        {
            Query(conn => conn.Execute("update projectspace set c_mappedname=@mappedName where u_id=@id", new
            {
                // Bound as a Guid, in the text form the ids are stored in.
                id = Guid.Parse(id),
                mappedName
            }));
        }

        public void DeleteProjectSpace(Guid id, IDbConnection connection)
        {
            Query(conn => conn.Execute("delete from projectspace where u_id=@id", new { id }), connection);
        }

        public IReadOnlyCollection<SyncItem> GetSyncItems(Guid accessInfoId)
        {
            return QueryList<SyncItem>(SQL_GET_SYNC_ITEMS, new{ accessInfoId });
        }

        /// <summary>
        /// The string is joined at compile time, adding a parent filter after the account filter.
        /// </summary>
        public IReadOnlyCollection<SyncItem> GetSyncItemsByParentId(Guid parentId, Guid accessInfoId)
        {
            const string sql = SQL_GET_SYNC_ITEMS + " AND u_parentid = @parentId";
            return QueryList<SyncItem>(sql,
                new { parentId, accessInfoId });
        }

        /// <summary>
        /// QueryFirstOrDefault yields the type's default when no row matches both id and account.
        /// </summary>
        public SyncItem GetSyncItemById(Guid id, Guid accessInfoId, IDbConnection connection)
        {
            const string sql = SQL_GET_SYNC_ITEMS + " AND u_id = @id";
            return Query(conn => conn.QueryFirstOrDefault<SyncItem>(sql, new
            {
                id,
                accessInfoId
            }), connection);
        }

        /// <summary>
        /// Works as an upsert: it first updates by (u_id, u_accessInfoId), and only if zero rows
        /// change does it insert the space. The true result only satisfies Query's need for a
        /// return value.
        /// </summary>
        private void UpdateProjectSpace(ProjectSpace projectSpace, IDbConnection connection)
        {
            Query(conn =>
            {
                if (conn.Execute(
                        "update projectspace set c_MappedName=@MappedName, c_MappedNewName=@MappedNewName, b_synchronize=@Synchronize, b_locked=@Locked, c_name=@Name, b_found=@Found, i_length=@Length WHERE u_id=@Id and u_accessInfoId=@AccessInfoId",
                        projectSpace) == 0)
                    conn.Execute(
                        "insert into projectspace(c_MappedName, c_MappedNewName, b_synchronize, u_id, b_locked, c_name, b_found, i_length, u_accessInfoId) values (@MappedName, @MappedNewName, @Synchronize, @Id, @Locked, @Name, @Found, @Length, @AccessInfoId)",
                        projectSpace);

                return true;
            }, connection);
        }
    }
}
