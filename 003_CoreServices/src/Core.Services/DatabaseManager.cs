using System;
using System.Diagnostics;
using System.IO;
using Npgsql;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Zarządzanie bazą danych programu (PostgreSQL): tworzenie i aktualizacja, kopie (pg_dump/pg_restore z PATH),
    /// usuwanie, przebudowa indeksów i archiwum. Archiwum to osobna baza "{baza}_archiwum", do której ArchiveData
    /// przenosi wpisy dziennika zdarzeń sprzed bieżącego roku.
    /// </summary>
    public class DatabaseManager
    {
        #region Fields
        private const string BackupFormat = "yyyyMMdd_HHmmss";
        private readonly NpgsqlConnectionStringBuilder _connection;
        private readonly IDatabaseUpdatesProvider _provider;
        private readonly string _database;
        private readonly string _archive;
        #endregion

        public DatabaseManager(string connectionString, IDatabaseUpdatesProvider provider)
        {
            _connection = new NpgsqlConnectionStringBuilder(connectionString);
            _provider = provider;
            _database = _connection.Database;
            _archive = _database + "_archiwum";
        }

        #region Methods

        /// <summary>
        /// Tworzy bazę danych, jeśli nie istnieje, i wykonuje skrypty nowsze od wersji bazy, do wersji programu włącznie.
        /// Zwraca datę utworzenia bazy danych (dla wersji demonstracyjnej początek okresu próbnego; skrypty są te same).
        /// </summary>
        public DateTime Update(string version, bool isDemo)
        {
            CreateDatabase(_database);
            return Upgrade(_database, new Version(version));
        }

        /// <summary>
        /// Zapisuje kopię bazy danych w folderze dir; zwraca nazwę pliku kopii (yyyyMMdd_HHmmss.bak).
        /// </summary>
        public string CreateBackup(string dir)
        {
            return Backup(_database, dir, DateTime.Now.ToString(BackupFormat) + ".bak");
        }

        /// <summary>
        /// Zapisuje kopię bazy archiwum w folderze dir; zwraca nazwę pliku kopii (Archiwum_yyyyMMdd_HHmmss.bak).
        /// </summary>
        public string CreateArchiveBackup(string dir)
        {
            return Backup(_archive, dir, "Archiwum_" + DateTime.Now.ToString(BackupFormat) + ".bak");
        }

        /// <summary>
        /// Odtwarza bazę danych i (jeśli podano plik) bazę archiwum z kopii; bazy muszą być wcześniej usunięte.
        /// </summary>
        public void RestoreBackup(string backupFile, string archiveFile)
        {
            if (!string.IsNullOrEmpty(backupFile))
            {
                Restore(_database, backupFile);
            }
            if (!string.IsNullOrEmpty(archiveFile))
            {
                Restore(_archive, archiveFile);
            }
        }

        /// <summary>
        /// Usuwa bazę danych, a z withArchive także bazę archiwum.
        /// </summary>
        public void DropDatabase(bool withArchive)
        {
            NpgsqlConnection.ClearAllPools();
            Execute("postgres", string.Format("DROP DATABASE IF EXISTS \"{0}\" WITH (FORCE)", _database));
            if (withArchive)
            {
                Execute("postgres", string.Format("DROP DATABASE IF EXISTS \"{0}\" WITH (FORCE)", _archive));
            }
        }

        public void RebuildIndexes()
        {
            Execute(_database, string.Format("REINDEX DATABASE \"{0}\"", _database));
        }

        /// <summary>
        /// Przenosi wpisy dziennika zdarzeń sprzed bieżącego roku do bazy archiwum (tworzy ją w razie potrzeby).
        /// </summary>
        public void ArchiveData()
        {
            CreateDatabase(_archive);
            Upgrade(_archive, new Version(_provider.GetLastVersion()));
            const string condition = "Date < date_trunc('year', now())";
            using (var source = Open(_database))
            using (var target = Open(_archive))
            using (var transaction = source.BeginTransaction())
            {
                using (var reader = source.BeginRawBinaryCopy("COPY (SELECT * FROM EventsLog WHERE " + condition + ") TO STDOUT (FORMAT BINARY)"))
                using (var writer = target.BeginRawBinaryCopy("COPY EventsLog FROM STDIN (FORMAT BINARY)"))
                {
                    reader.CopyTo(writer);
                }
                new NpgsqlCommand("DELETE FROM EventsLog WHERE " + condition, source, transaction).ExecuteNonQuery();
                transaction.Commit();
            }
        }

        private void CreateDatabase(string database)
        {
            using (var cnn = Open("postgres"))
            {
                var command = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @name", cnn);
                command.Parameters.AddWithValue("name", database);
                if ((long)command.ExecuteScalar() == 0)
                {
                    new NpgsqlCommand(string.Format("CREATE DATABASE \"{0}\" ENCODING 'UTF8' TEMPLATE template0", database), cnn).ExecuteNonQuery();
                }
            }
        }

        private DateTime Upgrade(string database, Version version)
        {
            using (var cnn = Open(database))
            {
                var exists = (bool)new NpgsqlCommand("SELECT to_regclass('databaseversion') IS NOT NULL", cnn).ExecuteScalar();
                var current = exists ? new Version((string)new NpgsqlCommand("SELECT Version FROM DatabaseVersion", cnn).ExecuteScalar()) : null;
                foreach (var script in _provider.GetScripts())
                {
                    if ((current == null || script.Key > current) && script.Key <= version)
                    {
                        using (var transaction = cnn.BeginTransaction())
                        {
                            new NpgsqlCommand(script.Value, cnn, transaction).ExecuteNonQuery();
                            var command = new NpgsqlCommand("UPDATE DatabaseVersion SET Version = @version", cnn, transaction);
                            command.Parameters.AddWithValue("version", script.Key.ToString());
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                return (DateTime)new NpgsqlCommand("SELECT Created FROM DatabaseVersion", cnn).ExecuteScalar();
            }
        }

        private string Backup(string database, string dir, string fileName)
        {
            Run("pg_dump", string.Format("-F c -f \"{0}\" \"{1}\"", Path.Combine(dir, fileName), database));
            return fileName;
        }

        private void Restore(string database, string file)
        {
            CreateDatabase(database);
            Run("pg_restore", string.Format("--no-owner -d \"{0}\" \"{1}\"", database, file));
        }

        private NpgsqlConnection Open(string database)
        {
            var cnn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(_connection.ConnectionString) { Database = database }.ConnectionString);
            cnn.Open();
            return cnn;
        }

        private void Execute(string database, string sql)
        {
            using (var cnn = Open(database))
            {
                new NpgsqlCommand(sql, cnn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uruchamia narzędzie PostgreSQL (z PATH) dla serwera z parametrów połączenia.
        /// </summary>
        private void Run(string tool, string arguments)
        {
            var info = new ProcessStartInfo(tool, string.Format("-h \"{0}\" -p {1} -U \"{2}\" {3}", _connection.Host, _connection.Port, _connection.Username, arguments))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            if (!string.IsNullOrEmpty(_connection.Password))
            {
                info.EnvironmentVariables["PGPASSWORD"] = _connection.Password;
            }
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception(string.Format("{0}: {1}", tool, error));
                }
            }
        }

        #endregion
    }
}
