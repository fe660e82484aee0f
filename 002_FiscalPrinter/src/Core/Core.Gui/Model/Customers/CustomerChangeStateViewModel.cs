/*
 * Dialog for changing a customer's status: Show loads the customer and copies its status into an
 * editable Status, and saving passes that status to the customer service.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Gui.Model.Customers
{
	public class CustomerChangeStateViewModel : DialogModel<Customer>
	{
	    private ICoreCustomerService _customerService;

	    private int _status;
	    public CustomerChangeStateViewModel() : base(new View.Customers.CustomerChangeStateView())
		{
		    _customerService = ServiceLocator.GetService<ICoreCustomerService>();
		}

        public bool Show(int customerId)
        {
            Item = _customerService.GetCustomer(customerId);
            Status = Item.Status;
            return Show();
        }

        public int Status
	    {
	        get { return _status; }
            set { SetProperty(ref _status, value, () => Status); }
	    }

	    /// <summary>
	    /// The change goes through the service by id, not through Item, whose Status stays as
	    /// loaded.
	    /// </summary>
	    protected override bool OnSaving()
	    {
            _customerService.ChangeCustomerState(Item.Id, Status);
            return base.OnSaving();
	    }
    }
}
