/*
 * Runs the maintenance service against the shared fixture database. The tests cover login and its
 * event log, setting storage, repeated schema updates, and a full archive, backup, drop and
 * restore cycle. They share that database, so rows written by one test stay visible to the next.
 * The backup test also drops the database and restores it. Each test also gets its own temporary
 * folder for backup and archive files, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using Ellenia.Core.Services.Model;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    [Collection("Database")]
    public class MaintenanceServiceTests : IDisposable
    {
        private readonly DatabaseFixture _db;
        private readonly TestMaintenanceService _service = new TestMaintenanceService();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh folder name from
        /// the GUID.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ellenia-tests-" + Guid.NewGuid().ToString("N"));

        public MaintenanceServiceTests(DatabaseFixture db)
        {
            _db = db;
            Directory.CreateDirectory(Path.Combine(_dir, "default"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void Authenticate_RightAndWrongPassword_LogsAndRemembersUser()
        {
            var ok = _service.Authenticate("Administrator", "admin", 0);
            Assert.True(ok.IsAuthenticated);
            Assert.Contains("9000", ok.Permissions);
            Assert.Equal("Administrator", _service.GetSetting(CoreMaintenanceService.LastLoggedUser).Value);

            var wrong = _service.Authenticate("Administrator", "zle", 0);
            Assert.False(wrong.IsAuthenticated);
            Assert.Empty(wrong.Permissions);
            // Both kinds of login use event type 60 and are told apart only by Description, so
            // each count must be exactly one.
            Assert.Equal(1L, _db.Scalar("SELECT count(*) FROM EventsLog WHERE Type = 60 AND Description = 'Logowanie użytkownika'"));
            Assert.Equal(1L, _db.Scalar("SELECT count(*) FROM EventsLog WHERE Type = 60 AND Description = 'Nieudana próba logowania'"));

            _service.ChangeLogRead(3, "1.2.3");
            // The test expects the version passed to ChangeLogRead to be stored as setting 209
            // under the same key 3.
            Assert.Equal("1.2.3", _service.GetSetting(209, 3).Value);

            // użytkownik z domyślnym wyborem punktu 0 ("wszystkie punkty")
            new CoreConfigurationService().UpdateUser(new User { Symbol = "WP", Name = "Wszystkie punkty", Password = "x", IdCompany = 0, Permissions = "100" }, true, 0, "ADM");
            // The user belongs to company 0, and logging in to point 0 must accept it.
            Assert.True(_service.Authenticate("WP", "x", 0).IsAuthenticated);
        }

        [Fact]
        public void Update_CreatesDatabaseOnce_AndReturnsCreationDate()
        {
            Assert.InRange(_db.Created, DateTime.Now.AddHours(-1), DateTime.Now);
            // A second Update on an existing database must return the stored creation date and not
            // a new one.
            Assert.Equal(_db.Created, _db.Manager.Update("1.0.0.0", false));
            Assert.Equal("1.0.0", _service.GetDatabaseVersion());
            // The scripts are expected to seed exactly 32 settings for IdCompany 0.
            Assert.Equal(32L, _db.Scalar("SELECT count(*) FROM Setting WHERE IdCompany = 0"));
            _service.RebuildIndexes();
        }

        [Fact]
        public void Backup_Archive_Restore_BringDataBack()
        {
            var main = new CoreConfigurationService().GetCompany().Id;
            new CoreConfigurationService().UpdateUser(new User { Symbol = "BK", Password = "x", IdCompany = main, Permissions = "" }, true, 0, null);
            // The 2020 log row is expected to move out of the main database during archiving. It
            // is checked again in the archive database after the restore.
            _db.Scalar("INSERT INTO EventsLog (Date, Type, Description) VALUES ('2020-05-01', 1, 'stare')");

            _service.ArchiveDatabase(_dir, _dir);
            Assert.Equal(0L, _db.Scalar("SELECT count(*) FROM EventsLog WHERE Description = 'stare'"));
            // Single() fails the test unless archiving wrote exactly one Archiwum_*.bak file.
            var archive = Directory.GetFiles(_dir, "Archiwum_*.bak").Single();
            var backup = _db.Manager.CreateBackup(_dir);
            // CreateBackup returns only the file name, as 8 digits, an underscore and 6 digits, so
            // the restore joins it with the folder.
            Assert.Matches(@"^\d{8}_\d{6}\.bak$", backup);

            _service.DropDatabase();
            // After the restore, the user BK is back in the main database, and the archived row is
            // in the database whose name is the main name plus "_archiwum".
            _db.Manager.RestoreBackup(Path.Combine(_dir, backup), archive);
            Assert.NotNull(new CoreConfigurationService().GetUser("BK"));
            var archiveDb = new Npgsql.NpgsqlConnectionStringBuilder(_db.ConnectionString).Database + "_archiwum";
            Assert.Equal(1L, _db.Scalar("SELECT count(*) FROM EventsLog WHERE Description = 'stare'", archiveDb));
        }
    }
}
