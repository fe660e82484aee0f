/*
 * Integration tests on the shared test database. They cover paging with database-side sorting and
 * filtering through VirtualizingCollection, settings export and import through SettingsSerializer,
 * and XML export of a filtered customer list imported back through the customer service. Each test
 * logs in with role "101". Rows written by one test stay for the later ones, so each test filters
 * on a name prefix only it uses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Ellenia.Core.Gui.Collections;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;
using Xunit;

namespace Ellenia.Core.Gui.Tests
{
    /// <summary>
    /// Classes in the "Gui" collection share one GuiFixture, and with it one database and one
    /// ServiceLocator.
    /// </summary>
    [Collection("Gui")]
    public class DataTests
    {
        private readonly GuiFixture _fx;
        /// <summary>
        /// This field initializer runs when xUnit builds the test class, after the collection
        /// fixture has already started ServiceLocator.
        /// </summary>
        private readonly ICoreCustomerService _customers = ServiceLocator.GetService<ICoreCustomerService>();

        public DataTests(GuiFixture fx)
        {
            _fx = fx;
            _fx.Login("101");
        }

        private static Customer NewCustomer(string name, string pesel)
        {
            // DocNumber is derived from the PESEL, so each generated customer gets a distinct one.
            // The Kraków address is what the XML round trip later checks.
            return new Customer { Name = name, Pesel = pesel, DocNumber = "D" + pesel, Address = new Address { City = "Kraków", Street = "Długa" } };
        }

        [Fact]
        public void VirtualizingCollection_loads_pages_sorts_and_filters_in_database()
        {
            // For i = 7 this gives name "Strona 007" and PESEL 70010100007, which is 11 digits.
            // Zero-padded names make the name sort match the numeric order.
            _customers.ImportData(Enumerable.Range(0, 150).Select(i => NewCustomer("Strona " + i.ToString("000"), "7001010" + i.ToString("0000"))).ToList());
            IDataViewLoader loader = _customers.GetDataLoader(typeof(CustomerView));
            loader.SetSort(Order.Asc("Name"));
            var items = new VirtualizingCollection<CustomerView>(loader);
            int resets = 0;
            items.CollectionChanged += (s, e) => resets++;

            items.Where(new List<ICriterion> { Expression.Like("Name", "Strona%") });

            Assert.Equal(150, items.Count);
            // Reading items far apart triggers separate page loads. Distinct over all 150 names
            // then checks that pages neither repeat nor skip rows.
            Assert.Equal(new[] { "Strona 000", "Strona 120", "Strona 149" }, new[] { items[0], items[120], items[149] }.Select(x => x.Name));
            Assert.Equal(120, items.IndexOf(items[120]));
            Assert.Equal(150, items.Select(x => x.Name).Distinct().Count());

            items.OrderBy(Order.Desc("Name"));
            Assert.Equal("Strona 149", items[0].Name);
            items.Where(new List<ICriterion> { Expression.Like("Name", "Strona 14%") });
            // "Strona 14%" matches 140 to 149, which the descending order returns from 149 down to
            // 140. Exactly three CollectionChanged events are expected over the two Where calls
            // and the OrderBy.
            Assert.Equal(new[] { "Strona 149", "Strona 140" }, new[] { items.First().Name, items.Last().Name });
            Assert.Equal(3, resets);
        }

        [Fact]
        public void Settings_export_and_import_through_serializer()
        {
            var service = ServiceLocator.GetService<ISettingsService>();
            int idCompany = PrincipalHelper.Identity.Company.Id;
            string file = Path.GetTempFileName();
            // The current settings are saved to the file before one of them is changed, so
            // importing the file must restore them.
            new SettingsSerializer().Serialize(service.GetSettingList(idCompany)).Save(file);

            var setting = service.GetSetting(CoreSettings.CoreIdentifiers.AutoLoggoutTime, idCompany);
            setting.Value = "15";
            service.UpdateSetting(setting, idCompany, "test");
            Assert.Equal("15", service.GetSetting(CoreSettings.CoreIdentifiers.AutoLoggoutTime, idCompany).Value);

            List<Setting> definitions;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                definitions = new SettingsSerializer().Deserialize(stream).ToList();
            }
            // Importing the file sets AutoLoggoutTime back to the "0" recorded at export.
            service.ImportData(definitions, idCompany, "test");

            Assert.Equal("FIRMA", XDocument.Load(file).Root.Attribute("Point").Value);
            // After the import the stored list matches the file in both order and values.
            Assert.Equal(service.GetSettingList(idCompany).Select(x => x.Id + "=" + x.Value), definitions.Select(x => x.Id + "=" + x.Value));
            Assert.Equal("0", service.GetSetting(CoreSettings.CoreIdentifiers.AutoLoggoutTime, idCompany).Value);
            File.Delete(file);
        }

        [Fact]
        public void Customers_xml_export_of_filtered_list_imports_back()
        {
            _customers.UpdateCustomer(NewCustomer("Eksport Jan", "60010112345"));
            _customers.UpdateCustomer(NewCustomer("Eksport Anna", "60010154321"));
            var criterions = new CustomersFilterModel { Name = "Eksport" }.BuildCriterions();
            string file = Path.GetTempFileName();

            IDataViewLoader loader = _customers.GetDataLoader(typeof(Customer));
            loader.SetFilter(criterions);
            // The export holds only the two "Eksport" customers, because the filter is applied in
            // the query.
            var exported = loader.GetDataItems<Customer>();
            using (var sw = new StreamWriter(file))
            {
                new XmlSerializer(typeof(List<Customer>)).Serialize(sw, exported);
            }

            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                // The import adds the deserialized customers as new rows rather than updating the
                // existing ones, so each name ends up stored twice.
                _customers.ImportData((List<Customer>)new XmlSerializer(typeof(List<Customer>)).Deserialize(reader));
            }

            // The same loader runs its filtered query again, so it now returns the two originals
            // and their two imported copies.
            var all = loader.GetDataItems<Customer>();
            Assert.Equal(2, exported.Count);
            Assert.Equal(new[] { "Eksport Anna", "Eksport Anna", "Eksport Jan", "Eksport Jan" }, all.Select(x => x.Name).OrderBy(x => x));
            Assert.All(all, x => Assert.Equal("Kraków", x.Address.City));
            File.Delete(file);
        }
    }
}
