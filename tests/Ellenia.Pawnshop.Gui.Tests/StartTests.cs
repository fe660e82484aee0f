/*
 * Starts the pawnshop program against the test database through its own maintenance service. Each
 * test first runs CheckDatabase, so the database exists even after a test drops it. The tests
 * cover backup writing and rotation, which depend on the AutoBackups and MaxBackups settings. They
 * also check the administrator's permissions, the logout callback of the company view model, and
 * the Autofac container built by Bootstrapper. The container test checks that CoreSettings is
 * filled from setting rows and changes with the logged-in point. Settings changed here stay in the
 * database for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Ellenia.Core.Gui.Model.Config;
using Ellenia.Core.Services;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Security;
using Ellenia.Pawnshop.Gui.Services;
using Xunit;

namespace Ellenia.Pawnshop.Gui.Tests
{
    /// <summary>
    /// Start programu na bazie testów: usługa serwisowa programu i kontener usług.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// The database is checked against the version of the assembly holding
        /// PawnshopMaintenanceService, not against a fixed number.
        /// </summary>
        private static readonly Version ProgramVersion = typeof(PawnshopMaintenanceService).Assembly.GetName().Version;
        private readonly PawnshopMaintenanceService _service = new PawnshopMaintenanceService();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ellenia-pawnshop-" + Guid.NewGuid().ToString("N"));

        public StartTests()
        {
            _service.CheckDatabase(ProgramVersion, false);
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Reads the setting, replaces only its Value and writes it back, so the other fields of
        /// the stored row stay as they were.
        /// </summary>
        private void SetSetting(int id, string value)
        {
            var setting = _service.GetSetting(id);
            setting.Value = value;
            _service.UpdateSetting(setting, 0, null);
        }

        [Fact]
        public void CheckDatabase_CreatesThenRecognisesDatabase()
        {
            _service.DropDatabase();
            var created = _service.CheckDatabase(ProgramVersion, false);

            Assert.InRange(created, DateTime.Now.AddHours(-1), DateTime.Now);
            // Calling CheckDatabase again on an existing database must return the same creation
            // date, and the database version must equal the provider's last version.
            Assert.Equal(created, _service.CheckDatabase(ProgramVersion, false));
            Assert.Equal(new DatabaseUpdatesProvider().GetLastVersion(), _service.GetDatabaseVersion());
        }

        /// <summary>
        /// The expected counts go as follows. A forced run with AutoBackups "0" writes 2 new files
        /// and keeps all 3 old ones, so nothing is rotated. An automatic run with "1" leaves 1 new
        /// and 1 old file, 2 in all, which equals MaxBackups. An automatic run with "0" writes
        /// nothing and keeps the old files.
        /// </summary>
        [Theory]
        [InlineData(true, "0", 3, 2)]
        [InlineData(false, "1", 1, 1)]
        [InlineData(false, "0", 3, 0)]
        public void BackupData_ForcedOrAutomatic_WritesBakAndRotates(bool force, string autoBackups, int oldLeft, int newCount)
        {
            SetSetting(CoreSettings.CoreIdentifiers.AutoBackups, autoBackups);
            SetSetting(CoreSettings.CoreIdentifiers.MaxBackups, "2");
            foreach (var day in new[] { 1, 2, 3 })
                File.WriteAllText(Path.Combine(_dir, $"2020010{day}_120000.bak"), "");

            _service.BackupData(force, _dir, _dir);
            // The backup names carry time down to the second, so the pause gives the second call a
            // different name.
            System.Threading.Thread.Sleep(1100);
            _service.BackupData(force, _dir, _dir);

            // The pattern keeps only names with 8 digits, an underscore and 6 digits, like the
            // seeded 20200101_120000.bak. The seeded files start with "2020"; the new ones do not.
            var files = Directory.GetFiles(_dir, "????????_??????.bak").Select(Path.GetFileName).ToList();
            Assert.Equal(oldLeft, files.Count(x => x.StartsWith("2020")));
            Assert.Equal(newCount, files.Count(x => !x.StartsWith("2020")));
        }

        [Fact]
        public void GetAdmin_HasJoinedPermissionsOfTheProgram()
        {
            var admin = _service.GetAdmin();

            Assert.Equal("Administrator", admin.Symbol);
            // The administrator's permissions must be exactly the program's permission list joined
            // with ';', and must contain at least the listed codes.
            Assert.Equal(CorePermissions.JoinPermissions(PawnshopMaintenanceService.Permissions), admin.Permissions);
            Assert.Subset(new HashSet<string>(admin.Permissions.Split(';')),
                new HashSet<string> { "100", "101", "110", "120", "125", "130", "140", "144", "500", "515", "520", "539", "540" });
        }

        [Fact]
        public void OwnAccountChanged_LogsOut()
        {
            bool loggedOut = false;
            // The locator and a principal holding only CONFIG are set before the modules are
            // built, and the principal is bound to point 0.
            ServiceLocator.Start(Bootstrapper.BuildContainer());
            PrincipalHelper.SetPrincipal(new CompanyPrincipal(new CompanyIdentity(null, _service.GetCompany(0)), new[] { CorePermissions.CONFIG }));
            // The callback only sets the flag, so the assert below shows that CurrUserModified
            // called the logout action.
            var company = new PawnshopModulesProvider(() => loggedOut = true).GetStandardModules()
                .SelectMany(x => x.Options).Select(x => x.Model).OfType<CompanyViewModel>().Single();

            company.CurrUserModified();

            Assert.True(loggedOut);
        }

        [Fact]
        public void Container_ResolvesServicesAndCoreSettingsFromSettingRows()
        {
            SetSetting(CoreSettings.CoreIdentifiers.PersonalDataAuthorizationMethod, "2");
            SetSetting(CoreSettings.CoreIdentifiers.CustomizedDescription, "Wzrost;Oczy");
            SetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterCOM, "2");
            SetSetting(CoreSettings.CoreIdentifiers.AutoLoggoutTime, "15");
            SetSetting(CoreSettings.CoreIdentifiers.FiscalPrinterProtocol, "1");

            // With no principal, the settings resolve from the rows that SetSetting wrote, which
            // are scoped to 0.
            PrincipalHelper.SetPrincipal(null);
            using (var container = Bootstrapper.BuildContainer())
            {
                foreach (var type in new[] { typeof(ICoreConfigurationService), typeof(ICompanyService), typeof(IUserService), typeof(ISchemeService),
                    typeof(ISettingsService), typeof(ISecurityService), typeof(IDatabaseService), typeof(IUpdatesService), typeof(ICoreCustomerService) })
                    Assert.True(type.IsInstanceOfType(container.Resolve(type)));
                Assert.IsType<PawnshopMaintenanceService>(container.Resolve<ICoreMaintenanceService>());

                var settings = container.Resolve<CoreSettings>();
                // Two resolves under the same principal must return the same CoreSettings
                // instance.
                Assert.Same(settings, container.Resolve<CoreSettings>());
                Assert.Equal(2, settings.PersonalDataAuthorizationMethod);
                Assert.Equal(new[] { "Wzrost", "Oczy" }, settings.CustomizedDescriptions);
                // The stored value "2" must come out as the port name "COM3", and protocol "1"
                // must come out as POSNET_Posnet.
                Assert.Equal("COM3", settings.FiscalPrinterCOMName);
                Assert.Equal(15, settings.AutoLoggoutTime);
                Assert.Equal(FiscalPrinterProtocol.POSNET_Posnet, settings.FiscalPrinterProtocol);
                // RememberLastLoggedUser and AddressPrefix are not set by this test, so these
                // values come from the existing rows.
                Assert.True(settings.RememberLastLoggedUser);
                Assert.Equal("ul.", settings.AddressPrefix);

                // logowanie do punktu z własnym ustawieniem: ustawienia tego punktu
                var point = _service.GetCompany(0);
                var logout = _service.GetSetting(CoreSettings.CoreIdentifiers.AutoLoggoutTime, point.Id);
                logout.Value = "30";
                _service.UpdateSetting(logout, point.Id, null);
                PrincipalHelper.SetPrincipal(new CompanyPrincipal(new CompanyIdentity(null, point), new string[0]));
                // The point's own AutoLoggoutTime of 30 now overrides the 15 set above, because
                // the principal is bound to that point.
                Assert.Equal(30, container.Resolve<CoreSettings>().AutoLoggoutTime);
            }
        }
    }
}
