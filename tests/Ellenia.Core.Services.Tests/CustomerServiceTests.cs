/*
 * Integration tests for CoreCustomerService on the shared database. A customer is round-tripped
 * with source of income, customized description and consent record, then looked up by name and
 * number, changed in state, imported from XML, anonymized and deleted. Data loaders then apply
 * ICriterion filters, sorting and paging to customer, user and employer data. Add builds every
 * customer with the same address, document number "D" + PESEL and employer "Huta " + name, and
 * later filters rely on these.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    [Collection("Database")]
    public class CustomerServiceTests
    {
        private readonly DatabaseFixture _db;
        private readonly CoreCustomerService _service = new CoreCustomerService();

        public CustomerServiceTests(DatabaseFixture db)
        {
            _db = db;
        }

        private int Add(string name, string pesel, string parameter2 = null, string giodo = null)
        {
            var customer = new Customer { Name = name, Pesel = pesel, DocNumber = "D" + pesel, Address = new Address { City = "Kraków", Street = "Długa", Number = "1" } };
            customer.SourceOfIncome.EmployerName = "Huta " + name;
            customer.CustomizedDescription.Parameter2 = parameter2;
            customer.Giodo.Description = giodo;
            return _service.UpdateCustomer(customer);
        }

        [Fact]
        public void Customers_Update_Find_State_Anonimize_Delete_Import()
        {
            var id = Add("Nowak Anna", "80010112345", "VIP", "zgoda ustna");
            var loaded = _service.GetCustomer(id);
            Assert.Equal("Huta Nowak Anna", loaded.SourceOfIncome.EmployerName);
            Assert.Equal("VIP", loaded.CustomizedDescription.Parameter2);
            Assert.Equal(_service.GetGiodoId(id), loaded.Giodo.Id);
            Assert.Equal("zgoda ustna", loaded.Giodo.Description);

            // The PESEL argument accepts a LIKE pattern with "%". The second call finds the
            // customer by document number alone.
            Assert.Equal(new[] { id }, _service.GetCustomerIds("Nowak Anna", "8001011234%", null));
            Assert.Equal(new[] { id }, _service.GetCustomerIds(null, "D80010112345"));
            // Id 0 matches any customer with that number, while passing the customer's own id
            // excludes it.
            Assert.True(_service.ExistAnotherCustomerWithNumber(0, null, "80010112345"));
            Assert.False(_service.ExistAnotherCustomerWithNumber(id, null, "80010112345"));

            _service.ChangeCustomerState(id, 2);
            Assert.Equal(2, _service.GetCustomer(id).Status);

            // The customer is round-tripped through XmlSerializer. ImportData adds a new customer
            // rather than updating, so the copy is found by the same document number under another
            // id, with its consent description carried over.
            var xml = new XmlSerializer(typeof(List<Customer>));
            var writer = new StringWriter();
            xml.Serialize(writer, new List<Customer> { _service.GetCustomer(id) });
            _service.ImportData((List<Customer>)xml.Deserialize(new StringReader(writer.ToString())));
            var copyId = _service.GetCustomerIds(null, "D80010112345").Single(x => x != id);
            Assert.Equal("zgoda ustna", _service.GetCustomer(copyId).Giodo.Description);

            _service.AnonimizeCustomer(id);
            var anonymous = _service.GetCustomer(id);
            // Anonymizing overwrites name, PESEL and city with "***".
            Assert.Equal(new[] { "***", "***", "***" }, new[] { anonymous.Name, anonymous.Pesel, anonymous.Address.City });

            _service.DeleteCustomer(id);
            Assert.Null(_service.GetCustomer(id));
            // Deleting a customer also removes its CustomerGiodo rows.
            Assert.Equal(0L, _db.Scalar($"SELECT count(*) FROM CustomerGiodo WHERE IdCustomer = {id}"));
        }

        /// <summary>
        /// Each entry pairs a filter with the names it must select from the three seed customers,
        /// listed in name order.
        /// </summary>
        public static IEnumerable<object[]> Filters()
        {
            yield return new object[] { Expression.MultiLike("Name", "kowal|zieli"), new[] { "Kowalska Ewa", "Kowalski Jan", "Zieliński Piotr" } };
            yield return new object[] { Expression.MultiLike("Name", "kowal&jan"), new[] { "Kowalski Jan" } };
            yield return new object[] { Expression.And(Expression.Like("Name", "%kowal%"), Expression.Not(Expression.Eq("Pesel", "90020254321"))), new[] { "Kowalski Jan" } };
            yield return new object[] { Expression.And(Expression.In("Pesel", new[] { "90010112345", "90030312345" }), Expression.IsNotNull("Parameter2")), new[] { "Kowalski Jan" } };
            yield return new object[] { Expression.And(Expression.Like("Address", "%Długa%"), Expression.IsNull("Parameter2")), new[] { "Kowalska Ewa", "Zieliński Piotr" } };
            yield return new object[] { Expression.Or(Expression.Like("Parameter1", "stał%"), Expression.Like("Parameter2", "stał%")), new[] { "Kowalski Jan" } };
            yield return new object[] { Expression.And(Expression.Eq("HasLoans", false), Expression.Ge("Pesel", "90020254321")), new[] { "Kowalska Ewa", "Zieliński Piotr" } };
            yield return new object[] { Subqueries.In("Id", "Customer", typeof(CustomerGiodo), new List<ICriterion> { Expression.Like("Description", "pisemna%") }), new[] { "Zieliński Piotr" } };
            yield return new object[] { Subqueries.Exists("Id", "Customer", typeof(CustomerGiodo), new List<ICriterion> { Expression.Like("Description", "pisemna%") }), new[] { "Zieliński Piotr" } };
            yield return new object[] { Subqueries.NotExists("Id", "Customer", typeof(CustomerGiodo), new List<ICriterion> { Expression.IsNotNull("Description") }), new[] { "Kowalska Ewa", "Kowalski Jan" } };
        }

        [Theory]
        [MemberData(nameof(Filters))]
        public void Loader_FiltersCustomerViewAndCustomersWithViewNames(ICriterion filter, string[] expected)
        {
            // Scalar returns a long, so the check compares with 0L. Comparing with the int 0 would
            // always be false and would seed duplicates. The seeds are added only once across
            // theory rows.
            if (_db.Scalar("SELECT count(*) FROM Customer WHERE Pesel LIKE '9001%'").Equals(0L))
            {
                Add("Kowalski Jan", "90010112345", "stały");
                Add("Kowalska Ewa", "90020254321");
                Add("Zieliński Piotr", "90030312345", null, "pisemna");
            }
            // The PESEL prefix limits every filter to the seed customers.
            var criteria = new List<ICriterion> { Expression.Like("Pesel", "900%"), filter };

            var view = _service.GetDataLoader(typeof(CustomerView));
            view.SetSort(Order.Asc("Name"));
            view.SetFilter(criteria);
            Assert.Equal(expected.Length, view.GetDataCount());
            // The arguments (1, 2) yield only the second row in name order, matching
            // Skip(1).Take(1), so a one-name result yields nothing.
            Assert.Equal(expected.Skip(1).Take(1), view.GetDataItems<CustomerView>(1, 2).Select(x => Name(x.Id)));

            var customers = _service.GetDataLoader(typeof(Customer));
            customers.SetFilter(criteria);
            // No sort is set on this loader, so names are ordered before comparing.
            Assert.Equal(expected, customers.GetDataItems<Customer>().Select(x => x.Name).OrderBy(x => x));
        }

        private string Name(int id) => _service.GetCustomer(id).Name;

        [Fact]
        public void Loader_UsersAndEmployersSortedAndPaged()
        {
            var config = new CoreConfigurationService();
            var point = config.GetCompany().Id;
            config.UpdateUser(new User { Symbol = "ZZ1", Name = "Z1", Password = "x", IdCompany = point }, true, 0, null);
            config.UpdateUser(new User { Symbol = "ZZ2", Name = "Z2", Password = "x", IdCompany = point }, true, 0, null);
            var users = config.GetDataLoader(typeof(User));
            // The lower-case pattern is expected to match upper-case symbols, so Like matches
            // regardless of case here.
            users.SetFilter(Expression.Like("Symbol", "zz%"));
            // Descending by upper(Symbol) gives ZZ2 then ZZ1, and the (1, 2) page returns ZZ1.
            users.SetSort(new List<Order> { Order.Desc("upper(Symbol)") });
            Assert.Equal(2, users.GetDataCount());
            Assert.Equal("ZZ1", users.GetDataItems<User>(1, 2).Single().Symbol);

            Add("Employer Test", "70010100000");
            var employers = _service.GetDataLoader(typeof(EmployerView));
            employers.SetFilter(new List<ICriterion> { Expression.Like("EmployerName", "huta employer%") });
            employers.SetSort(new Order("EmployerAddress", false));
            // The employer address is empty because Add sets only the employer name.
            Assert.Equal("", employers.GetDataItems<EmployerView>().Single().EmployerAddress);
            Assert.Equal(1, employers.GetDataCount());
        }
    }
}
