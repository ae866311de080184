/*
 * Keeps one SQLite database file per service in a hidden "databases" folder under a root folder
 * read from the registry handler, and runs Dapper queries against it. CheckDb is the entry point.
 * It creates the file with a dictionary table holding "Version" = "1" plus the subclass schema,
 * applies each Version whose Number is one above the stored value, then compacts the file. Each
 * helper opens its own connection from the file path, and schema changes run inside a
 * TransactionScope. The dictionary table also serves callers as a key/value store.
 */
using System.Transactions;
using Dapper;

using Microsoft.Data.Sqlite;
using Symeza.ProSystem.Trace;

using Symeza.Sync.DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;

using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;


namespace Symeza.Sync.DataAccess
{
    /// <summary>
    /// Pairs a schema version number with the delegate that moves the database from Number - 1 to
    /// Number; Upgrade matches entries on that difference.
    /// </summary>
    public class Version
    {
        public Version(int number, Action<IDbConnection> upgrade)
        {
            Number = number;
            Upgrade = upgrade;
        }

        public int Number { get; }
        public Action<IDbConnection> Upgrade { get; }
    }

    /// <summary>
    /// Writes values to parameters unchanged, so subclasses supply only the read conversion.
    /// </summary>
    internal abstract class SqliteTypeHandler<T> : SqlMapper.TypeHandler<T>
    {
        public override void SetValue(IDbDataParameter parameter, T value)
        {
            parameter.Value = value;
        }
    }

    internal class GuidHandler : SqliteTypeHandler<Guid>
    {
        /// <summary>
        /// Stored Guid values come back from SQLite as text, so the value is cast to string and
        /// parsed; a non-string value throws on the cast.
        /// </summary>
        public override Guid Parse(object value)
        {
            return Guid.Parse((string)value);
        }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public abstract class BaseDataService
    {
        protected static readonly PTracer Log = PTrace.getTracer("Symeza.Sync.DataAccess", typeof(BaseDataService));

        private readonly IRegistryHandler _registryHandler;
        public const string DatabaseFolder = "databases";
        private string _dataBaseFullFolder;

        /// <summary>
        /// An entry is applied when the stored version equals its Number minus one, so a new file
        /// only reaches entries chained from Number 2.
        /// </summary>
        protected abstract IReadOnlyCollection<Version> Versions { get; }
        /// <summary>
        /// Called inside the creation transaction, after the dictionary table exists and "Version"
        /// is set to "1".
        /// </summary>
        protected abstract void CreateDatabase(IDbConnection connection);

        /// <summary>
        /// Serializes CheckDb so two callers in this instance do not create or upgrade the file at
        /// once.
        /// </summary>
        private readonly object _lockObject = new object();

        protected Guid DefaultAccountId { get { return Guid.Parse("58e18bb8-34f1-4c25-9d5c-5a2ff3e1307b"); } }

        protected string DatabaseName { get; }

        /// <summary>
        /// Resolves and creates the folder at once, so construction throws if the registry has no
        /// root folder.
        /// </summary>
        protected BaseDataService(string databaseName, IRegistryHandler registryHandler)
        {

            _registryHandler = registryHandler;

            DatabaseName = databaseName;

            CheckFolder();
        }

        public void ClearAllPools()
        {
            SqliteConnection.ClearAllPools();
        }

        public string DataBaseFullFolder => _dataBaseFullFolder;


        /// <summary>
        /// REPLACE INTO removes any row with the same primary-key name before inserting, so saving
        /// an existing name overwrites its value.
        /// </summary>
        protected int SaveValue(string name, string val, IDbConnection connection)
        {
            return connection.Execute(
                @"REPLACE INTO dictionary (Name, Value) VALUES (@name, @val)", new { name, val });
        }

        public string GetValue(string name, IDbConnection connection)
        {
            return connection.QueryFirstOrDefault<string>(
                @"SELECT value FROM dictionary WHERE name = @name", new { name });
        }

        public string GetValue(string name)
        {
            return Query(connection => GetValue(name, connection));
        }

        public void SaveValue(string name, string val)
        {
            Query(connection => SaveValue(name, val, connection));
        }

        protected int DeleteValue(string name, IDbConnection connection)
        {
            return connection.Execute("delete from dictionary where name = @name", new { name });
        }

        public void DeleteValue(string name)
        {
            Query(connection => DeleteValue(name, connection));
        }

        protected IReadOnlyCollection<T> QueryList<T>(string sql, object param = null)
        {
            return Query(
                connection =>
                    connection.Query<T>(sql, param)
                        .ToList());
        }

        /// <summary>
        /// Registers the Guid handler, then runs the operation on the given connection or a new
        /// one. The using disposes either one, so a passed connection is also closed afterwards.
        /// Failures are traced and rethrown.
        /// </summary>
        protected T Query<T>(Func<IDbConnection, T> operation, IDbConnection connection = null)
        {
            try
            {
                SqlMapper.AddTypeHandler(new GuidHandler());

                using (var conn = (connection ?? GetConnection()))
                    return operation(conn);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
                throw;
            }
        }

        public int CheckDb()
        {
            lock (_lockObject)
            {
                // Only a missing file triggers creation; an existing file goes straight to
                // upgrading.
                if (!File.Exists(DatabaseFile))
                {
                    Log.Info($"Create database {DatabaseName}");

                    ExecuteTransaction(
                        connection =>
                        {
                            connection.Execute(
                                @"create table dictionary(
name string not null primary key,
value string not null)");
                            SaveValue("Version", "1", connection);

                            CreateDatabase(connection);
                        });
                }

                // Returns 0 when no upgrade step applied, otherwise the last version reached.
                var newVersion = Upgrade();

                // VACUUM runs on its own connection after the transactions have finished.
                RemoveEmptySpaces();

                return newVersion;
            }
        }

        public string DatabaseFile => Path.Combine(_dataBaseFullFolder, DatabaseName);

        protected void ExecuteQueries(IDbConnection connection, IReadOnlyCollection<string> queries)
        {
            foreach (var query in queries)
            {
                try
                {
                    connection.Execute(query);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Complete is reached only when the action returns normally. An exception disposes the
        /// scope uncompleted, so the ambient transaction rolls back, and the exception is then
        /// traced and rethrown.
        /// </summary>
        public void ExecuteTransaction(Action<IDbConnection> action)
        {
            try
            {
                using (var connection = GetConnection())
                using (var txScope = new TransactionScope())
                {
                    action(connection);

                    txScope.Complete();
                }
            }
            catch (Exception ex)
            {
                Log.TraceException(ex);
                throw;
            }
        }

        public void DeleteDatabase()
        {
            if (File.Exists(DatabaseFile))
                File.Delete(DatabaseFile);

            // Also removes every file matching "_*.db" in the folder holding the database file.
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(DatabaseFile) ?? "", "_*.db"))
                File.Delete(file);
        }

        protected void RemoveEmptySpaces()
        {
            using (var connection = GetConnection())
                connection.Execute("VACUUM");
        }

        private void CheckFolder()
        {
            var rootFolder = _registryHandler.GetRootFolder();

            // A null or empty root folder is rejected with an exception. Otherwise the root and
            // its hidden databases subfolder are created when absent.
            if (!string.IsNullOrEmpty(rootFolder))
            {
                _dataBaseFullFolder = Path.Combine(rootFolder, DatabaseFolder);
                if (!Directory.Exists(rootFolder))
                    Directory.CreateDirectory(rootFolder);
                if (!Directory.Exists(_dataBaseFullFolder))
                    Directory.CreateDirectory(_dataBaseFullFolder).Attributes |= FileAttributes.Hidden;
            }
            else
                throw new Exception("Root folder is not set");
        }

        private int Upgrade()
        {
            int newVersion = 0;
            Version toUpgrade;
            do
            {
                var curVersion = GetValue("Version");

                // Example: a stored "1" selects the entry with Number 2. After that entry saves
                // "2", the loop looks for Number 3 and stops when no entry matches.
                toUpgrade = Versions.FirstOrDefault(x => ((x.Number - 1).ToString()) == curVersion);

                if (toUpgrade != null)
                {
                    Log.Info($"Upgrade database {DatabaseName} to version {toUpgrade.Number}");

                    var version = toUpgrade;

                    ExecuteTransaction(
                        connection =>
                        {
                            version.Upgrade(connection);
                            SaveValue("Version", version.Number.ToString(), connection);
                            // Each pass rereads "Version" on a fresh connection, so the value
                            // saved here drives the next match.
                            newVersion = version.Number;
                        });
                }
            } while (toUpgrade != null);

            return newVersion;
        }

        private IDbConnection GetConnection()
        {
            // The connection is returned unopened; Dapper opens a closed connection for each call.
            return new SqliteConnection("Data Source=" + DatabaseFile);
        }
    }
}
