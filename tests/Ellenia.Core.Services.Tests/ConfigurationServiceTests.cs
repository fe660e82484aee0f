/*
 * Integration tests for CoreConfigurationService on the database shared through DatabaseFixture in
 * the "Database" collection. They cover settings read and written per company id, the main company
 * and its points, users and permission profiles, and document schemes with their templates. Some
 * side effects are checked by querying tables directly through _db.Scalar, such as event-log rows,
 * detached events and removed templates. Several assertions count rows, so they depend on what the
 * shared database holds when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Customers;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    [Collection("Database")]
    public class ConfigurationServiceTests
    {
        private readonly DatabaseFixture _db;
        private readonly CoreConfigurationService _service = new CoreConfigurationService();

        public ConfigurationServiceTests(DatabaseFixture db)
        {
            _db = db;
        }

        [Fact]
        public void Settings_CompanyOverrideIsCopyOnWrite_GlobalOnlyStaysGlobal_ImportWritesValues()
        {
            Assert.Contains(_service.GetSettingList(0), x => x.Id == 211 && x.Kind == "Ogólne");
            Assert.DoesNotContain(_service.GetSettingList(0), x => x.Id == 205);

            // Writing setting 217 for company 7 stores "15" for that company only and leaves the
            // company 0 value at "0". Exactly one row then exists for company 7.
            var logout = _service.GetSetting(217, 7);
            logout.IntValue = 15;
            _service.UpdateSetting(logout, 7, "ADM");
            Assert.Equal("0", _service.GetSetting(217, 0).Value);
            Assert.Equal("15 min", _service.GetSetting(217, 7).ToString());
            Assert.Single(_service.GetSettingList(7), x => x.Id == 217 && x.Value == "15");

            // Writing setting 215 under company 7 changes the value read for company 0, so this
            // setting is kept globally whatever company is passed.
            var casing = _service.GetSetting(215, 7);
            casing.IntValue = 2;
            _service.UpdateSetting(casing, 7, "ADM");
            Assert.Equal("wszystkie wielkie", _service.GetSetting(215, 0).ToString());

            // Importing for company 8 writes the known id 204 for that company only while company
            // 0 keeps true. The unknown id 999 is not created.
            _service.ImportData(new List<Setting> { new Setting(204, "0"), new Setting(999, "1") }, 8, "ADM");
            Assert.False(_service.GetSetting(204, 8).BoolValue);
            Assert.True(_service.GetSetting(204, 0).BoolValue);
            Assert.Null(_service.GetSetting(999, 8));
            // Expects three event-log rows of type 64 for companies 7 and 8 from the writes above.
            Assert.Equal(3L, _db.Scalar("SELECT count(*) FROM EventsLog WHERE Type = 64 AND IdCompany IN (7, 8)"));
        }

        [Fact]
        public void Company_PointsFollowMainData_UniqueSymbol_Delete()
        {
            var main = _service.GetCompany();
            Assert.True(main.IsMain);

            // A plain point follows the main company's name and owner address on save but keeps
            // its own address. With ChangeMainData set, a point keeps its own name.
            var point = main.NewPoint();
            point.Symbol = "P1";
            point.Address.City = "Kraków";
            var pointId = _service.UpdateCompany(point, main.Id, "ADM");
            var own = main.NewPoint();
            own.Symbol = "P2";
            own.ChangeMainData = true;
            own.Name = "Punkt własny";
            var ownId = _service.UpdateCompany(own, main.Id, "ADM");

            main.Name = "Lombard Sp. z o.o.";
            main.OwnerAddress = new Address { City = "Tarnów" };
            _service.UpdateCompany(main, main.Id, "ADM");

            var loaded = _service.GetCompany(pointId);
            Assert.Equal("Lombard Sp. z o.o.", loaded.Name);
            Assert.Equal("Tarnów", loaded.OwnerAddress.City);
            Assert.Equal("Kraków", loaded.Address.City);
            Assert.Equal(main.Id, loaded.Main.Id);
            // TotalCount is 3: the main company and the two points added here.
            Assert.Equal(3, loaded.TotalCount);
            Assert.Equal("Punkt własny", _service.GetCompany(ownId).Name);
            Assert.Equal(main.Id, _service.GetCompany(0).Id);

            var duplicate = main.NewPoint();
            duplicate.Symbol = "P1";
            // A duplicate point symbol is reported as an Exception whose inner exception carries
            // the message.
            var error = Assert.Throws<Exception>(() => _service.UpdateCompany(duplicate, main.Id, "ADM"));
            Assert.Equal("Punkt o symbolu: P1 już istnieje", error.InnerException.Message);

            _service.DeleteCompany(ownId, main.Id, "ADM");
            Assert.DoesNotContain(_service.GetCompanies(), x => x.Id == ownId);
        }

        [Fact]
        public void Users_PasswordCoded_UniqueSymbol_Managers_PermissionProfiles()
        {
            var pointId = _service.GetCompanies().First(x => x.IsMain).Id;
            // The true argument creates a new user.
            _service.UpdateUser(new User { Symbol = "JK", Name = "Jan Kowalski", Password = "tajne", Permissions = "100" }, true, 0, "ADM");
            _service.UpdateUser(new User { Symbol = "KS", Name = "Kasjer", Password = "x", IdCompany = pointId, Permissions = "100" }, true, 0, "ADM");

            var user = _service.GetUser("JK");
            Assert.True(CoreMaintenanceService.VerifyPassword("JK", "tajne", user.Password));
            Assert.False(CoreMaintenanceService.VerifyPassword("JK", "inne", user.Password));
            Assert.NotEqual(CoreMaintenanceService.CodePassword("JK", "tajne"), user.Password); // losowa sól
            user.Name = "Jan K.";
            // Saving with false keeps the stored coded password unchanged.
            _service.UpdateUser(user, false, 0, "ADM");
            Assert.Equal(user.Password, _service.GetUser("JK").Password);
            // The user created without IdCompany is listed as a manager, while the one tied to a
            // point is not.
            Assert.Equal(new[] { "Administrator", "JK" }, _service.GetManagerSymbols().OrderBy(x => x));

            var error = Assert.Throws<Exception>(() => _service.UpdateUser(new User { Symbol = "JK", Password = "x" }, true, 0, "ADM"));
            Assert.Equal("Symbol użytkownika musi być unikalny!", error.InnerException.Message);

            _service.SavePermissionProfile("Kasjer", "100");
            // Saving a profile under an existing name replaces its permissions instead of adding a
            // second profile.
            _service.SavePermissionProfile("Kasjer", "100;110");
            Assert.Equal("100;110", _service.GetPermissionProfiles().Single().Permissions);
            _service.DeletePermissionProfile("Kasjer");
            Assert.Empty(_service.GetPermissionProfiles());
        }

        [Fact]
        public void Schemes_PrefixRule_Default_Activation_DeleteDetachesEvents()
        {
            var first = new Scheme { Name = "Umowa pożyczki", Type = 1, NumberPrefix = "UP", IsDefault = true };
            first.Templates.Add(first.NewTemplate("umowa.docx", 2, true, false, true));
            var firstId = _service.UpdateScheme(first, false, 0, "ADM");
            // Sharing a prefix is allowed between schemes of the same Type but rejected for
            // another Type, with a message starting as asserted.
            var secondId = _service.UpdateScheme(new Scheme { Name = "Umowa 2", Type = 1, NumberPrefix = "UP" }, false, 0, "ADM");
            var error = Assert.Throws<Exception>(() => _service.UpdateScheme(new Scheme { Name = "Sprzedaż", Type = 2, NumberPrefix = "UP" }, false, 0, "ADM"));
            Assert.StartsWith("Podany prefiks jest już zdefiniowany", error.Message);

            _service.SetAsDefaultScheme(secondId, 0);
            Assert.False(_service.GetScheme(firstId).IsDefault);
            Assert.True(_service.GetScheme(secondId).IsDefault);
            _service.SetSchemeActivation(firstId, false, 0, "ADM");
            var loaded = _service.GetScheme(firstId);
            Assert.False(loaded.IsActive);
            Assert.Equal("umowa.docx", loaded.Templates.Single().Name);

            // The Event row is inserted with raw SQL. After DeleteScheme its IdSchema becomes NULL
            // rather than the row being deleted, and the scheme's templates are gone.
            var eventId = _db.Scalar($"INSERT INTO Event (IdSchema) VALUES ({firstId}) RETURNING Id");
            _service.DeleteScheme(firstId, 0, "ADM");
            Assert.Null(_service.GetScheme(firstId));
            Assert.Equal(DBNull.Value, _db.Scalar($"SELECT IdSchema FROM Event WHERE Id = {eventId}"));
            Assert.Equal(0L, _db.Scalar($"SELECT count(*) FROM Template WHERE IdScheme = {firstId}"));
        }
    }
}
