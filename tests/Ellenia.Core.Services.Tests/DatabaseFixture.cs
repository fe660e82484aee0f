/*
 * Drops the test database and rebuilds it once from the library's update scripts, then hands the
 * same connection string, manager and creation date to every test class in the "Database"
 * collection. TestMaintenanceService plugs in the library's scripts provider and exposes the
 * connection string that the fixture reuses. Scalar runs one query on its own connection.
 */
using System;
using Ellenia.Core.Services;
using Npgsql;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    /// <summary>
    /// Usługa serwisowa z dostawcą skryptów tej biblioteki (do czasu usługi programu, issue 7).
    /// </summary>
    public class TestMaintenanceService : CoreMaintenanceService
    {
        public override IDatabaseUpdatesProvider GetDatabaseUpdatesProvider() => new DatabaseUpdatesProvider();

        public string ConnectionString => GetConnectionString();
    }

    /// <summary>
    /// Baza testów tworzona od nowa przez DatabaseManager.Update ze skryptu biblioteki.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            ConnectionString = new TestMaintenanceService().ConnectionString;
            Manager = new DatabaseManager(ConnectionString, new DatabaseUpdatesProvider());
            Manager.DropDatabase(true);
            Created = Manager.Update("1.0.0.0", false);
        }

        public string ConnectionString { get; }
        public DatabaseManager Manager { get; }
        public DateTime Created { get; }

        public object Scalar(string sql, string database = null)
        {
            var builder = new NpgsqlConnectionStringBuilder(ConnectionString);
            // A null name keeps the database from the connection string; a name such as the main
            // name plus "_archiwum" queries another database on the same server.
            builder.Database = database ?? builder.Database;
            using (var cnn = new NpgsqlConnection(builder.ConnectionString))
            {
                cnn.Open();
                // ExecuteScalar returns the first column of the first row, so count(*) comes back
                // as a long, which is why the tests compare against 1L.
                return new NpgsqlCommand(sql, cnn).ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// xUnit creates a single DatabaseFixture for all classes marked [Collection("Database")] and
    /// does not run those classes in parallel.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
