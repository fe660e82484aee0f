/*
 * Edits a Customer in a dialog, keeping the name, PESEL/REGON and NIP in separate fields so the
 * Customer object (Item) is not changed until saving. Either constructor fills those fields.
 * OnValidate checks them with the Verification classes and the customer service. OnSaving copies
 * them back to Item, normalizes the numbers and passes Item to UpdateCustomer before letting the
 * base dialog finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Customers;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Gui.Model.Customers
{
    /// <summary>
    /// Okno dodawania i edycji danych klienta
    /// </summary>
    public class CustomerUpdateViewModel : DialogModel<Customer>
    {
        private readonly ICoreCustomerService _customerService;

        private string _name;
        private string _pesel;
        private string _nip;

        /// <summary>
        /// Nowy klient; tekst złożony z samych cyfr trafia do numeru PESEL, inny do nazwy
        /// </summary>
        public CustomerUpdateViewModel(string text, Func<CoreSettings> getSettings)
            : this(new Customer(), getSettings)
        {
            // Only a non-empty string of digits goes to Pesel, so "85010112345" becomes the PESEL,
            // while "Shop 1", null or an empty string becomes the name.
            if (!string.IsNullOrEmpty(text) && text.All(char.IsDigit))
            {
                Pesel = text;
            }
            else
            {
                Name = text;
            }
            // This runs after the chained constructor, so a new customer starts with the
            // configured address prefix in Street; the edit constructor leaves the address
            // untouched.
            Item.Address.Street = getSettings().AddressPrefix;
        }

        public CustomerUpdateViewModel(Customer customer, Func<CoreSettings> getSettings)
            : base(new CustomerUpdateView())
        {
            _customerService = ServiceLocator.GetService<ICoreCustomerService>();
            Item = customer;
            Name = customer.Name;
            Pesel = customer.Pesel;
            Nip = customer.Nip;
        }

        public IDictionary<int, string> Types
        {
            get { return new Dictionary<int, string> { { Customer.PERSON, "Osoba" }, { Customer.COMPANY, "Firma" } }; }
        }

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

        public string Nip
        {
            get { return _nip; }
            set { SetProperty(ref _nip, value, () => Nip); }
        }

        protected override bool OnValidate(int page)
        {
            Validate(() => Name, x => string.IsNullOrWhiteSpace(x), "Nazwa klienta nie może być pusta");

            // The duplicate search against other customers runs only when this first Validate call
            // returns true. SkipIdsVerification turns off the checksum test but not the duplicate
            // test.
            if (Validate(() => Nip, x => !Item.SkipIdsVerification && !string.IsNullOrEmpty(x) && !Gui.Verification.Nip.IsValid(x), "Nieprawidłowy numer NIP"))
            {
                Validate(() => Nip, x => !string.IsNullOrEmpty(x) && _customerService.ExistAnotherCustomerWithNumber(Item.Id, x, null), "Istnieje już inny klient o tym numerze NIP");
            }

            // The number is checked as a REGON only for a company; for any other customer type
            // only the duplicate test below applies.
            if (Validate(() => Pesel, x => !Item.SkipIdsVerification && !string.IsNullOrEmpty(x) && Item.Type == Customer.COMPANY && !Gui.Verification.Regon.IsValid(x), "Nieprawidłowy numer REGON"))
            {
                Validate(() => Pesel, x => !string.IsNullOrEmpty(x) && _customerService.ExistAnotherCustomerWithNumber(Item.Id, null, x), "Istnieje już inny klient o tym numerze PESEL/REGON");
            }

            return base.OnValidate(page);
        }

        protected override bool OnSaving()
        {
            Item.Name = Name;
            // Whitespace-only input is stored as null and any other input is trimmed, so " 123 "
            // is saved as "123"; the name is copied unchanged.
            Item.Pesel = string.IsNullOrWhiteSpace(Pesel) ? null : Pesel.Trim();
            Item.Nip = string.IsNullOrWhiteSpace(Nip) ? null : Nip.Trim();

            _customerService.UpdateCustomer(Item);

            return base.OnSaving();
        }
    }
}
