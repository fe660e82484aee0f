/*
 * Covers program maintenance: settings access, administrator lookup and login, password hashing,
 * database backup, restore, archiving and repair, and update checks. Settings calls go through a
 * new CoreConfigurationService each time. Database work goes through a DatabaseManager built on
 * each call from the connection string and GetDatabaseUpdatesProvider. Update work uses an
 * UpdateManager rooted at Folders.UpdatesPath. JoinPermissions and GetDatabaseUpdatesProvider
 * throw here, so the permission and database paths only work in a derived class that overrides
 * them.
 */
using System;
using System.Linq;
using System.Text;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using NHibernate.Criterion;
using System.Security.Cryptography;
using NHibernate;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ellenia.Core.Services
{
    public class CoreMaintenanceService : BaseManager, ICoreMaintenanceService, IDatabaseService, IUpdatesService, ISecurityService, IDataLoaderService
    {
        /// <summary>
        /// Setting id under which Authenticate stores the symbol of the last user who logged in
        /// successfully.
        /// </summary>
        public const int LastLoggedUser = 205;

        /// <summary>
        /// Virtual startup hooks. Here Start always succeeds and StartingActions does nothing.
        /// </summary>
        public virtual bool Start(Version version)
        {
            return true;
        }

        public virtual void StartingActions(int idCompany)
        { }

        public Company GetCompany(int id)
        {
            return new CoreConfigurationService().GetCompany(id);
        }

        /// <summary>
        /// Never throws. When the lookup throws or finds nothing, it returns a new unsaved Setting
        /// whose Value is defVal. For example, a missing MaxBackups setting with default "0" reads
        /// as 0.
        /// </summary>
        public Setting TryGetSetting(int id, string defVal)
        {
            Setting result = new Setting { Value = defVal };
            try
            {
                return GetSetting(id) ?? result;
            }
            catch { return result; }
        }

        public Setting GetSetting(int id, int IdCompany = 0)
        {
            return new CoreConfigurationService().GetSetting(id, IdCompany);
        }

        public void UpdateSetting(Setting setting, int IdCompany, string userSymbol)
        {
            new CoreConfigurationService().UpdateSetting(setting, IdCompany, userSymbol);
        }

        public virtual string JoinPermissions()
        {
            throw new Exception("Override method");
        }

        /// <summary>
        /// Returns the user flagged Internal, or an unsaved in-memory Administrator when none
        /// exists. In both cases Permissions is replaced with JoinPermissions, so the stored value
        /// is not used. UniqueResult throws if more than one internal user exists.
        /// </summary>
        public User GetAdmin()
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var criteria = session.CreateCriteria(typeof(User));
                    criteria.Add(Restrictions.Eq("Internal", true));
                    var user = criteria.UniqueResult<User>();
                    if (user == null)
                    {
                        user = new User { Internal = true, Symbol = "Administrator", Name = "Administrator", Permissions = JoinPermissions() };
                    }
                    else
                        user.Permissions = JoinPermissions();

                    return user;
                }
            }, "Błąd podczas pobierania danych użytkownika programu!");
        }

        /// <summary>
        /// Returns a SecurityContext even when the login fails, with IsAuthenticated false and no
        /// permissions. Each attempt, successful or not, adds an EventsLog login entry.
        /// </summary>
        public SecurityContext Authenticate(string symbol, string password, int idCompany)
        {
            return HandleException(() =>
            {
                using (var session = SessionFactory.OpenSession())
                {
                    var servicePassword = System.Configuration.ConfigurationManager.AppSettings["Service.Password"];
                    // The service login applies only when the Service.Password app setting is
                    // present and non-empty. It bypasses the user table and grants the full
                    // JoinPermissions list.
                    if (symbol == "ellenia" && !string.IsNullOrEmpty(servicePassword) && password == servicePassword)
                    {
                        session.Save(new EventsLog((int)EventsLog.Enum.Login, idCompany, symbol, "Logowanie serwisowe"));
                        return new SecurityContext() { IsAuthenticated = true, Symbol = "<ellenia>", Permissions = JoinPermissions().Split(';') };
                    }

                    var criteria = session.CreateCriteria(typeof(User));
                    criteria.Add(Restrictions.Eq("Symbol", symbol));
                    var user = criteria.UniqueResult<User>();
                    var isAuthorized = user != null && VerifyPassword(symbol, password, user.Password);
                    string[] permission = new string[] { };

                    if (isAuthorized)
                    {
                        // Records the symbol in the LastLoggedUser setting. The setting is read
                        // for idCompany but written with company 0.
                        var setting = GetSetting(LastLoggedUser, idCompany);
                        setting.Value = symbol;
                        UpdateSetting(setting, 0, null);

                        var permissions = user.Permissions;
                        // A user without a company gets the extra permission 9000. For example,
                        // "10;20" becomes ["10","20","9000"]. A user bound to a positive company
                        // id has that id used in the log entry instead of the passed one, and an
                        // IdCompany of 0 changes neither.
                        if (!(user.IdCompany.HasValue))
                            permissions += ";9000";
                        else if (user.IdCompany.HasValue && user.IdCompany.Value > 0)
                            idCompany = user.IdCompany.Value;

                        permission = permissions.Split(';');
                        session.Save(new EventsLog((int)EventsLog.Enum.Login, idCompany, symbol, "Logowanie użytkownika"));
                    }
                    else
                        session.Save(new EventsLog((int)EventsLog.Enum.Login, idCompany, symbol, "Nieudana próba logowania"));

                    return new SecurityContext()
                    {
                        Id = user?.Id ?? 0,
                        Symbol = user?.Symbol,
                        Name = user?.Name,
                        IsInternal = user?.Internal == true,
                        IsAuthenticated = isAuthorized,
                        Permissions = permission,
                        CompanyId = user?.IdCompany,
                    };
                }
            }, "Błąd podczas pobierania danych użytkownika programu!");
        }

        /// <summary>
        /// Koduje hasło skrótem PBKDF2 z losową solą (zapis: sól$skrót, Base64).
        /// </summary>
        public static string CodePassword(string symbol, string pwd, byte[] salt = null)
        {
            // Without a salt argument a fresh 16-byte random salt is drawn. VerifyPassword passes
            // the stored salt instead so that the same derivation can be reproduced.
            if (salt == null)
            {
                salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(salt);
            }
            // The symbol is prefixed to the password before the 10,000-iteration derivation of 20
            // bytes. The output is 24 Base64 characters for the salt, then $, then 28 for the
            // hash.
            using (var hash = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(symbol + pwd), salt, 10000))
                return Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash.GetBytes(20));
        }

        /// <summary>
        /// Sprawdza hasło z zapisanym skrótem; hasła zapisane wcześniej skrótem MD5 (bez soli) są nadal przyjmowane.
        /// </summary>
        public static bool VerifyPassword(string symbol, string pwd, string coded)
        {
            // Base64 never contains $, so a salted value splits into exactly two parts. A null
            // stored value becomes "", fails both checks and returns false.
            var parts = (coded ?? "").Split('$');
            if (parts.Length == 2)
                return coded == CodePassword(symbol, pwd, Convert.FromBase64String(parts[0]));

            var data = Encoding.ASCII.GetBytes(symbol + pwd);
            var hash = new MD5CryptoServiceProvider().ComputeHash(data);
            return coded == Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Does nothing when path is empty. The force flag skips both the AutoBackups setting and
        /// the once-a-day check.
        /// </summary>
        public void BackupData(bool force, string path, string defaultPath)
        {
            HandleException(() =>
            {
                var backupPath = path;
                if (string.IsNullOrEmpty(backupPath))
                    return;

                var dbBackup = TryGetSetting(CoreSettings.CoreIdentifiers.AutoBackups, "0").BoolValue;
                var maxBackups = TryGetSetting(CoreSettings.CoreIdentifiers.MaxBackups, "0").IntValue;

                // IsBackupRequired, which also prunes old files, only runs when automatic backups
                // are on, because the && stops before it otherwise.
                if (force || (dbBackup && IsBackupRequired(backupPath, maxBackups)))
                {
                    // A target not under the root of a fixed drive is swapped for defaultPath. The
                    // file is written there and then moved to the requested path.
                    var isDeviceReady = DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.Fixed && backupPath.StartsWith(x.RootDirectory.FullName, StringComparison.CurrentCultureIgnoreCase));
                    if (!isDeviceReady)
                        backupPath = defaultPath;

                    var fileName = GetDatabaseManager().CreateBackup(backupPath);
                    if (fileName != null && backupPath != path)
                        File.Move(Path.Combine(backupPath, fileName), Path.Combine(path, fileName));
                }
            }, "Błąd podczas wykonywania kopii baz danych programu.");
        }

        /// <summary>
        /// Reads backups named yyyyMMdd_HHmmss.bak, newest first. For example, with maxBackups 3
        /// and five files, the two oldest are deleted. It returns true when no backup exists or the
        /// newest is dated before today. A matching name that is not a valid date makes ParseExact
        /// throw.
        /// </summary>
        private bool IsBackupRequired(string backupPath, int maxBackups)
        {
            var fileList = (new DirectoryInfo(backupPath))
                .GetFiles("????????_??????.bak")
                .Select(x => new BackupInfo() { Path = x.FullName, Date = DateTime.ParseExact(Path.GetFileNameWithoutExtension(x.Name), "yyyyMMdd_HHmmss", null) })
                .OrderByDescending(x => x.Date).ToList();

            var lastBackupEntry = fileList.FirstOrDefault();

            if (maxBackups > 0 && fileList.Count > maxBackups)
                foreach (var file in fileList.Skip(maxBackups))
                    File.Delete(file.Path);

            return lastBackupEntry == null || lastBackupEntry.Date < DateTime.Today;
        }

        public void DropDatabase()
        {
            HandleException(() =>
            {
                GetDatabaseManager().DropDatabase(true);
            }, "Błąd podczas usuwania baz danych programu.");
        }

        /// <summary>
        /// Files outside path are first copied into it, and path + name is plain concatenation, so
        /// path must end with a separator. The database is then dropped and restored from the local
        /// copies.
        /// </summary>
        public void RestoreDatabase(string backupFile, string archiveFile, string path)
        {
            HandleException(() =>
            {
                Logger.Info("Prepare restoring database (backup file: " + backupFile + " archive file: " + archiveFile);

                if (!string.IsNullOrEmpty(backupFile) && !backupFile.StartsWith(path))
                {
                    var localPath = path + new FileInfo(backupFile).Name;
                    File.Copy(backupFile, localPath, true);
                    backupFile = localPath;
                }
                if (!string.IsNullOrEmpty(archiveFile) && !archiveFile.StartsWith(path))
                {
                    var localPath = path + new FileInfo(archiveFile).Name;
                    File.Copy(archiveFile, localPath, true);
                    archiveFile = localPath;
                }
                Logger.Info("Droping database previous database");
                var dbm = GetDatabaseManager();

                // The drop flag is true only when an archive file takes part in the restore.
                dbm.DropDatabase(!string.IsNullOrEmpty(archiveFile));
                // Waits two seconds between dropping and restoring.
                Thread.Sleep(2000);
                Logger.Info("Restoring database database");
                dbm.RestoreBackup(backupFile, archiveFile);

                Logger.Info("Restoring completed");
            }, "Błąd podczas odtwarzania kopii baz danych programu.");
        }

        /// <summary>
        /// Brings the database schema up to the given program version and returns the DateTime that
        /// the manager reports.
        /// </summary>
        public DateTime CheckDatabase(Version version, bool isDemo)
        {
            return GetDatabaseManager().Update(version.ToString(), isDemo);
        }

        private DatabaseManager GetDatabaseManager()
        {
            var connectionString = GetConnectionString();
            var provider = GetDatabaseUpdatesProvider();
            return new DatabaseManager(connectionString, provider);
        }


        public string GetDatabaseVersion()
        {
            return GetDatabaseUpdatesProvider().GetLastVersion();
        }

        public virtual IDatabaseUpdatesProvider GetDatabaseUpdatesProvider()
        {
            throw new Exception("Override database provider");
        }

        /// <summary>
        /// Runs Core.Diagnostic.exe from the application folder, hidden, with the argument
        /// MSSQL$SQLEXPRESS. It blocks until that process exits and is not wrapped in
        /// HandleException.
        /// </summary>
        public void RepairDatabaseConnection()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Core.Diagnostic.exe");
            var info = new ProcessStartInfo() { FileName = path, Arguments = "MSSQL$SQLEXPRESS", WindowStyle = ProcessWindowStyle.Hidden };
            using (var process = Process.Start(info))
                process.WaitForExit();
        }

        public void RebuildIndexes()
        {
            HandleException(() =>
            {
                GetDatabaseManager().RebuildIndexes();
            }, "Błąd podczas przebudowy indeksów baz danych programu.");
        }

        /// <summary>
        /// Archives data in the database before the backup file is written. The same fixed-drive
        /// fallback and move as in BackupData then apply to the archive file.
        /// </summary>
        public void ArchiveDatabase(string path, string defaultPath)
        {
            HandleException(() =>
            {
                var backupPath = path;
                if (string.IsNullOrEmpty(backupPath))
                    return;

                var manager = GetDatabaseManager();
                manager.ArchiveData();

                var isDeviceReady = DriveInfo.GetDrives().Any(x => x.DriveType == DriveType.Fixed && backupPath.StartsWith(x.RootDirectory.FullName, StringComparison.CurrentCultureIgnoreCase));
                if (!isDeviceReady)
                    backupPath = defaultPath;

                var fileName = manager.CreateArchiveBackup(backupPath);

                if (fileName != null && backupPath != path)
                    File.Move(Path.Combine(backupPath, fileName), Path.Combine(path, fileName));

            }, "Błąd podczas archiwizacji baz danych programu.");
        }


        public Update CheckUpdates(Version current, License license)
        {
            return HandleException(() =>
            {
                var manager = new UpdateManager(Folders.UpdatesPath);
                return CheckRequired(manager.CheckRemoteUpdates(current, license));
            }, "Błąd podczas sprawdzania aktualizacji programu.");
        }

        /// <summary>
        /// Returns only the locally found update. The remote check runs on a thread-pool thread,
        /// and its result and any exception are discarded. For example, with current 2.1 and a
        /// local 2.3, the remote check starts from 2.3. It only runs when the license covers
        /// updates after today and the GetUpdates setting is on.
        /// </summary>
        public Update StartupCheckUpdates(Version current, Model.License license)
        {
            return HandleException(() =>
            {
                var manager = new UpdateManager(Folders.UpdatesPath);
                var localUpdate = manager.CheckLocalUpdates(current);

                var lastVersion = (localUpdate != null && localUpdate.Version > current) ? localUpdate.Version : current;
                if (license.UpdatesTo > DateTime.Today && AutoUpdateEnabled())
                {
                    ThreadPool.QueueUserWorkItem(
                        (x) =>
                        {
                            try
                            {
                                manager.CheckRemoteUpdates(lastVersion, license);
                            }
                            catch (Exception) { }
                        },
                        this);
                }
                return CheckRequired(localUpdate);
            }, "Błąd podczas sprawdzania aktualizacji programu.");
        }

        /// <summary>
        /// In service mode any found update is marked required. A null update stays null.
        /// </summary>
        private Update CheckRequired(Update update)
        {
            if (update != null && IsServiceMode)
                update.IsRequired = true;
            return update;
        }

        public byte[] GetUpdate(Update update)
        {
            var manager = new UpdateManager(Folders.UpdatesPath);
            return manager.GetUpdate(update);
        }

        /// <summary>
        /// Treats a missing or unreadable GetUpdates setting as disabled.
        /// </summary>
        private bool AutoUpdateEnabled()
        {
            try
            {
                return GetSetting(CoreSettings.CoreIdentifiers.GetUpdates).BoolValue;
            }
            catch { return false; }
        }

        /// <summary>
        /// Stores the version string as the last changelog viewed for this company.
        /// </summary>
        public void ChangeLogRead(int companyId, string version)
        {
            var setting = GetSetting(CoreSettings.CoreIdentifiers.LastViewedChangelog, companyId);
            setting.Value = version;
            UpdateSetting(setting, companyId, null);
        }
    }
}
