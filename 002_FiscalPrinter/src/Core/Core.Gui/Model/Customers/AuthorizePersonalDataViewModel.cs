/*
 * Dialog that confirms a customer's identity before access to their personal data: the operator
 * re-enters name, PESEL and document number, which are checked against the stored customer. Saving
 * records the authorization on the current principal. Show must be called first, so that Item and
 * the required identifier count are loaded before validation.
 */
using System;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Gui.Model.Customers
{
	public class AuthorizePersonalDataViewModel : DialogModel<Customer>
	{
	    private ICoreCustomerService _customerService;
	    private string _name;
	    private string _pesel;
	    private string _docNumber;

        public AuthorizePersonalDataViewModel() : base(new View.Customers.AuthorizePersonalDataView())
		{
		    _customerService = ServiceLocator.GetService<ICoreCustomerService>();
		}

        public bool Show(Customer customer)
        {
            Item = _customerService.GetCustomer(customer.Id);
            PersonalDataAuthorizationMethod = ServiceLocator.GetService<CoreSettings>().PersonalDataAuthorizationMethod;
            return Show();
        }

        public int PersonalDataAuthorizationMethod { get; set; }

	    public string Name
	    {
	        get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public string Pesel
        {
            get { return _pesel; }
            set { SetProperty(ref _pesel, value, () => Pesel); }
        }

        public string DocNumber
        {
            get { return _docNumber; }
            set { SetProperty(ref _docNumber, value, () => DocNumber); }
        }

	    protected override bool OnValidate(int page)
	    {
	        var notEmptyItemCount = new[] { Item.Name, Item.Pesel, Item.DocNumber }.Count(x => !string.IsNullOrEmpty(x));
	        var notEmptyVerifyCount = new[] { Name, Pesel, DocNumber }.Count(x => !string.IsNullOrEmpty(x));
            // The required count is capped at how many identifiers the customer has: with the
            // setting at 2 and a name and PESEL stored, min is 2; with only a name stored, min is
            // 1.
            var min = Math.Min(notEmptyItemCount, PersonalDataAuthorizationMethod);
            string message = String.Format("Wymagane jest podanie conajmniej {0} identyfikatorów klienta", PersonalDataAuthorizationMethod);
            // Each first predicate flags an empty field when its stored value is empty or too few
            // fields are filled; with min 2 and only a name entered, the empty PESEL and document
            // fields are flagged. The mismatch check runs only when that first call returns true.
            if (Validate(() => Name, x => string.IsNullOrEmpty(x) && (string.IsNullOrEmpty(Item.Name) || notEmptyVerifyCount < min), message))
            {
                Validate(() => Name, x => !string.IsNullOrEmpty(x) && !Equals(x, Item.Name), "Niezgodne nazwisko, imię");
            }
	        if (Validate(() => Pesel, x => string.IsNullOrEmpty(x) && (string.IsNullOrEmpty(Item.Pesel) || notEmptyVerifyCount < min), message))
	        {
                Validate(() => Pesel, x => !string.IsNullOrEmpty(x) && !Equals(x, Item.Pesel), "Niezgodny numer PESEL");
            }
	        if (Validate(() => DocNumber, x => string.IsNullOrEmpty(x) && (string.IsNullOrEmpty(Item.DocNumber) || notEmptyVerifyCount < min), message))
	        {
                Validate(() => DocNumber, x => !string.IsNullOrEmpty(x) && !Equals(x, Item.DocNumber), "Niezgodny numer dokumentu");
            }
            return base.OnValidate(page);
        }

	    /// <summary>
	    /// Ignores spaces and case, so "AB 123" matches "ab123"; a null first argument gives false.
	    /// Two-string Equals calls in this class bind here, not to object.Equals.
	    /// </summary>
	    private bool Equals(string str1, string str2)
	    {
	        return str1?.Replace(" ", "").Equals(str2?.Replace(" ", ""), StringComparison.CurrentCultureIgnoreCase) ?? false;
	    }

        protected override bool OnSaving()
        {
            PrincipalHelper.Principal.AuthorizePersonalDataAccess(Item.Id);
            return base.OnSaving();
        }
    }
}
