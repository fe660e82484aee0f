/*
 * Holds the extra-details page for one customer, whose labels for up to five free-text customer
 * parameters come from configuration. The constructor resolves the customer service and reads the
 * labels once through LoadParameters. SetCustomer then swaps in the customer being shown. The page
 * raises change notification only for Customer; the label texts and their visibility flags are
 * fixed once the object is built.
 */
using System.Collections.ObjectModel;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Gui.Model
{
    public class CustomerSourceOfIncomeViewModel : ViewModel, ICustomerDetailsViewModel
    {
        private readonly ICoreCustomerService _customerService;

        public CustomerSourceOfIncomeViewModel()
        {
            _customerService = ServiceLocator.GetService<ICoreCustomerService>();
            LoadParameters();
        }

        /// <summary>
        /// Loads the customer through the service and stores whatever AuthorizedAccess returns. Id
        /// 0 is what the owning list passes when nothing is selected.
        /// </summary>
        public void SetCustomer(int idCustomer)
        {
            Customer = _customerService.GetCustomer(idCustomer).AuthorizedAccess();
        }

        private Customer _customer;

        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                SetProperty(ref _customer, value, () => Customer);

            }
        }
        
        public string Parameter1 { get; set; }

        /// <summary>
        /// A label counts as visible only when it holds non-whitespace text, so null, "" and "   "
        /// all hide their field.
        /// </summary>
        public bool Parameter1Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Parameter1);
            }
        }

        public string Parameter2 { get; set; }

        public bool Parameter2Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Parameter2);
            }
        }

        public string Parameter3 { get; set; }

        public bool Parameter3Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Parameter3);
            }
        }

        public string Parameter4 { get; set; }

        public bool Parameter4Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Parameter4);
            }
        }

        public string Parameter5 { get; set; }

        public bool Parameter5Visible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Parameter5);
            }
        }

        /// <summary>
        /// True only when none of the five labels is visible, meaning no labels have been
        /// configured at all.
        /// </summary>
        public bool ConfigureParameters
        {
            get
            {
                return !(Parameter1Visible || Parameter2Visible || Parameter3Visible || Parameter4Visible || Parameter5Visible);
            }
        }

        /// <summary>
        /// Reads CoreSettings.CustomizedDescriptions and maps slots 0 to 4 onto Parameter1 to
        /// Parameter5.
        /// </summary>
        private void LoadParameters()
        {
            CoreSettings settings = ServiceLocator.GetService<CoreSettings>();
            string[] parameters = settings.CustomizedDescriptions;
            var ModifyParameter = new System.Func<int, string>(x =>
            {
                // A missing array or one shorter than the slot gives null. For example, a
                // two-entry array leaves Parameter3 to Parameter5 null and hidden.
                if (parameters != null && parameters.Length > x)
                {
                    string desc = parameters[x];
                    // Appends a colon so each label reads as a caption. For example, "Employer"
                    // becomes "Employer:", while "Income:" and blank entries are left as they are.
                    if (!string.IsNullOrWhiteSpace(desc) && !desc.EndsWith(":"))
                    {
                        desc = desc + ":";
                    }
                    return desc;
                }
                else
                {
                    return null;
                }
            });

            Parameter1 = ModifyParameter(0);
            Parameter2 = ModifyParameter(1);
            Parameter3 = ModifyParameter(2);
            Parameter4 = ModifyParameter(3);
            Parameter5 = ModifyParameter(4);
        }

        public string Title
        {
            get { return Resources.CUSTOMER_OTHERS; }
        }

        public bool Visible
        {
            get { return true; }
        }

        /// <summary>
        /// Returning null makes CustomersViewModel skip this page when it gathers extra toolbar
        /// commands.
        /// </summary>
        public ObservableCollection<ModuleCommand> Commands
        {
            get { return null; }
        }

    }
}
