/*
 * Customer data tab. SetCustomer loads the customer by id from ICoreCustomerService, passes it
 * through AuthorizedAccess and publishes it as the bindable Customer. The tab has a fixed title,
 * is always visible and returns null for Commands.
 */
using System.Collections.ObjectModel;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Zakładka szczegółów klienta: dane podstawowe i adres
    /// </summary>
    public class CustomerDetailsViewModel : ViewModel, ICustomerDetailsViewModel
    {
        private readonly ICoreCustomerService _customerService;
        private Customer _customer;

        public CustomerDetailsViewModel()
        {
            _customerService = ServiceLocator.GetService<ICoreCustomerService>();
        }

        public void SetCustomer(int idCustomer)
        {
            Customer = _customerService.GetCustomer(idCustomer).AuthorizedAccess();
        }

        public Customer Customer
        {
            get { return _customer; }
            set { SetProperty(ref _customer, value, () => Customer); }
        }

        public string Title
        {
            get { return "Dane klienta"; }
        }

        public bool Visible
        {
            get { return true; }
        }

        public ObservableCollection<ModuleCommand> Commands
        {
            get { return null; }
        }
    }
}
