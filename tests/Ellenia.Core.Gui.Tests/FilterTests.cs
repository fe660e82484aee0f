/*
 * Checks the criteria lists that filter models build. Describe turns each criterion tree into
 * compact text so whole lists can be compared as strings. The tests cover building twice and
 * clearing on the customer filter, personal-data authorization granted as a side effect of
 * building a customer filter, and the scheme filter's company restriction.
 */
using System.Linq;
using Ellenia.Core.Gui.Model;
using Ellenia.Core.Gui.Model.Config;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model.Customers;
using Ellenia.Core.Services.Model.Security;
using Xunit;

namespace Ellenia.Core.Gui.Tests
{
    [Collection("Gui")]
    public class FilterTests
    {
        private readonly GuiFixture _fx;

        public FilterTests(GuiFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// Or nodes are written recursively, In values joined by '|', and simple expressions by
        /// class name (Eq, Like) with property and value. Any other criterion gives only its type
        /// name.
        /// </summary>
        public static string Describe(ICriterion c)
        {
            switch (c)
            {
                case Or o: return $"Or({Describe(o.Lhs)},{Describe(o.Rhs)})";
                case In i: return $"In({i.PropertyName},{string.Join("|", i.Values.Cast<object>())})";
                case SimpleExpression s: return $"{s.GetType().Name}({s.PropertyName},{s.Value})";
                default: return c.GetType().Name;
            }
        }

        [Fact]
        public void Customers_filter_builds_criteria_and_description_once()
        {
            _fx.Login("101");
            var filter = new CustomersFilterModel { HasLoans = true, Name = "Kowal|Nowak", Phone = "600", Status = 2, OthersData = "VIP" };
            // The first call is discarded. The second must give the same criteria and description,
            // so building does not pile up criteria.
            filter.BuildCriterions();
            var criterions = filter.BuildCriterions().Select(Describe);

            // "Kowal|Nowak" is split on '|' into contains-Likes joined by Or, in reverse order.
            // Phone becomes a prefix Like, and OthersData checks Parameter1 to Parameter5 through
            // right-nested Ors.
            Assert.Equal(new[]
            {
                "Eq(HasLoans,True)",
                "Or(Like(Name,%Nowak%),Like(Name,%Kowal%))",
                "Like(Phone,600%)",
                "Eq(Status,2)",
                "Or(Like(Parameter1,VIP%),Or(Like(Parameter2,VIP%),Or(Like(Parameter3,VIP%),Or(Like(Parameter4,VIP%),Like(Parameter5,VIP%)))))"
            }, criterions);
            Assert.Equal("  Nazwa klienta: Kowal|Nowak  Telefon: 600  Status: 2  Dane dodatkowe: VIP", filter.CriterionDescription);

            filter.ClearCriterions();
            // ClearCriterions resets the text fields but keeps HasLoans, and empties the
            // description.
            Assert.Equal(new[] { "Eq(HasLoans,True)" }, filter.BuildCriterions().Select(Describe));
            Assert.Equal("", filter.CriterionDescription);
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void Customers_filter_authorizes_personal_data_by_enough_criteria_details_mask_the_rest(int method, bool authorized)
        {
            _fx.Login("101");
            // The customer is created while logged in with role "101". The PESEL ends with the
            // method number, so each case inserts a distinct customer.
            int id = ServiceLocator.GetService<ICoreCustomerService>().UpdateCustomer(
                new Customer { Name = "Zielińska Ewa " + method, Pesel = "9001011234" + method, Address = new Address { City = "Gdańsk" } });

            // Login() with no roles is used, so access can come only from the authorization method
            // chosen on the next line.
            _fx.Login();
            _fx.Settings.PersonalDataAuthorizationMethod = method;
            // Building a filter on the exact full name is what grants access under method 1 and
            // does not grant it under method 2.
            new CustomersFilterModel { Name = "Zielińska Ewa " + method }.BuildCriterions();

            Assert.Equal(authorized, PersonalDataAccess.IsAuthorized(id));
            var details = new CustomerDetailsViewModel();
            details.SetCustomer(id);
            Assert.Equal(authorized ? "Zielińska Ewa " + method : "---", details.Customer.Name);
        }

        [Theory]
        [InlineData(null, 0, "")]
        [InlineData("Umowa", 1, ";Like(Name,%Umowa%);Eq(IsActive,True)")]
        [InlineData("", 2, ";Eq(IsActive,False)")]
        public void Schemes_filter_limits_to_global_and_current_point(string name, int status, string expected)
        {
            _fx.Login("101");
            var filter = new SchemesFilterModel { Name = name, Status = status };

            // Every scheme list starts with IdCompany in 0 or the current company. A null or empty
            // name adds no Like, status 1 and 2 add IsActive true and false, and status 0 adds
            // nothing.
            Assert.Equal("In(IdCompany,0|" + PrincipalHelper.Identity.Company.Id + ")" + expected,
                string.Join(";", filter.BuildCriterions().Select(Describe)));

            filter.ClearCriterions();
            Assert.Equal(new object[] { null, 0 }, new object[] { filter.Name, filter.Status });
        }
    }
}
