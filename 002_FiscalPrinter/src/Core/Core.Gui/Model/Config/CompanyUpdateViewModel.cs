/*
 * Edits one Company in a paged dialog. OnInitialize normalises the item's text casing and copies
 * editable values into bindable string properties, removing separators from postcodes, Nip, Regon
 * and the bank account. OnValidate checks those strings, and on failure it returns the dialog to
 * page 0. OnSaving puts the separators back, writes the values to the item and persists it through
 * the company service with the logged-in identity's company Id and name. Description2 carries
 * either ParentsNames or ShortName, depending on whether Item.Type is 1. Fields such as FirstName
 * and BankName are only cased on the item and are not copied.
 */
using Ellenia.Core.Gui.Converters;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Verification;
using Ellenia.Core.Gui.View.Config;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Customers;
using System;

namespace Ellenia.Core.Gui.Model.Config
{
    public class CompanyUpdateViewModel : DialogModel<Company>
    {
        private readonly ICompanyService _companyService;

        /// <summary>
        /// Index of the dialog page being shown. A failed validation sets it back to 0.
        /// </summary>
        private int _currentPage;

        private string _symbol;
        private string _name;
        private string _shortName;
        private string _parentsNames;
        private string _city;
        private string _postCode;
        private string _ownerPostCode;
        private string _bankAccount;
        private string _nip;
        private string _regon;

        /// <summary>
        /// The view is created through the base constructor, and the item is only stored here.
        /// Copying values into properties waits until OnInitialize.
        /// </summary>
        public CompanyUpdateViewModel(Company company)
            : base(new CompanyUpdateView())
        {
            _companyService = ServiceLocator.GetService<ICompanyService>();
            Item = company;
        }

        /// <summary>
        /// Overwrites the item's own fields with their cased versions before copying values.
        /// base.OnInitialize runs last, after every bound property has been filled.
        /// </summary>
        protected override void OnInitialize()
        {
            Item.FirstName = CharacterCasingConverter.ApplyCharacterCasing(Item.FirstName);
            Item.LastName = CharacterCasingConverter.ApplyCharacterCasing(Item.LastName);
            Item.BankName = CharacterCasingConverter.ApplyCharacterCasing(Item.BankName);
            Item.TaxOffice = CharacterCasingConverter.ApplyCharacterCasing(Item.TaxOffice);
            Item.Address.Street = CharacterCasingConverter.ApplyCharacterCasing(Item.Address.Street);
            Item.Address.Commune = CharacterCasingConverter.ApplyCharacterCasing(Item.Address.Commune);
            Item.Address.County = CharacterCasingConverter.ApplyCharacterCasing(Item.Address.County);
            Item.Address.Voivodoship = CharacterCasingConverter.ApplyCharacterCasing(Item.Address.Voivodoship);

            // A missing owner address is replaced by a blank Address so the dialog has something
            // to edit; OnSaving sets it back to null if it is still empty. An existing postcode
            // such as "12-345" becomes "12345" for the edit field.
            if(Item.OwnerAddress == null)
            {
                Item.OwnerAddress = new Address();
            } 
            else
            {
                OwnerPostCode = string.IsNullOrWhiteSpace(Item.OwnerAddress.PostCode) ? null : Item.OwnerAddress.PostCode.Replace("-", "");
            }

            // Type 1 keeps ParentsNames in Description2, and every other type keeps ShortName
            // there. OnSaving writes the value back using the same test.
            if (Item.Type == 1)
            {
                ParentsNames = CharacterCasingConverter.ApplyCharacterCasing(Item.Description2);
            }
            else
            {
                ShortName = CharacterCasingConverter.ApplyCharacterCasing(Item.Description2);
            }

            Name = CharacterCasingConverter.ApplyCharacterCasing(Item.Name);
            City = CharacterCasingConverter.ApplyCharacterCasing(Item.Address.City);
            Symbol = Item.Symbol;
            // Blank values become null, and the other values keep only their digits. For example,
            // a Nip of "123-456-78-90" becomes "1234567890", and the bank account loses its
            // spaces.
            PostCode = string.IsNullOrWhiteSpace(Item.Address.PostCode) ? null : Item.Address.PostCode.Replace("-", "");
            Nip = string.IsNullOrWhiteSpace(Item.Nip) ? null : Item.Nip.Replace("-", "");
            Regon = string.IsNullOrWhiteSpace(Item.Regon) ? null : Item.Regon.Replace("-", "");
            BankAccount = string.IsNullOrWhiteSpace(Item.BankAccount) ? null : Item.BankAccount.Replace(" ", "");

            base.OnInitialize();
        }

        /// <summary>
        /// Adds one rule per field. Symbol is required only when MultiPoints is true. The format
        /// rules accept empty input, so postcodes, Nip, Regon and the account stay optional.
        /// </summary>
        protected override bool OnValidate(int page)
        {
            this.Validate(() => Symbol, x => MultiPoints && String.IsNullOrWhiteSpace(x), "Symbol nie może być pusty");
            this.Validate(() => Name, x => String.IsNullOrWhiteSpace(x), "Nazwa firmy nie może być pusta");
            this.Validate(() => City, x => String.IsNullOrWhiteSpace(x), "Miejscowość nie może być pusta");
            this.Validate(() => PostCode, x => !IsValidPostCode(x), "Niepoprawny numer kodu pocztowego");
            this.Validate(() => OwnerPostCode, x => !IsValidPostCode(x), "Niepoprawny numer kodu pocztowego");
            this.Validate(() => Nip, x => !IsValidNip(x), "Nieprawidłowy numer NIP");
            this.Validate(() => Regon, x => !IsValidRegon(x), "Nieprawidłowy numer REGON");
            this.Validate(() => BankAccount, x => !IsValidBankAccount(x), "Nieprawidłowy numer rachunku bankowego");

            if (!base.OnValidate(page))
            {
                CurrentPage = 0;

                return false;
            }

            return true;
        }

        protected override bool OnSaving()
        {
            Item.Name = Name;
            Item.Address.City = City;

            // Splits the postcode after its second character, so "12345" becomes "12-345".
            string realPostCode = GetRealValue(PostCode);
            Item.Address.PostCode = String.IsNullOrEmpty(realPostCode) ? null : String.Format("{0}-{1}", realPostCode.Substring(0, 2), realPostCode.Substring(2));

            string realNip = GetRealValue(Nip);
            // Regroups Nip as 3-3-2-rest, so "1234567890" becomes "123-456-78-90".
            Item.Nip = String.IsNullOrEmpty(realNip) ? null : String.Format("{0}-{1}-{2}-{3}", realNip.Substring(0, 3), realNip.Substring(3, 3), realNip.Substring(6, 2), realNip.Substring(8));

            string realRegon = GetRealValue(Regon);
            // Regon is stored trimmed, with no separators added.
            Item.Regon = String.IsNullOrEmpty(realRegon) ? null : realRegon;

            string realBankAccount = GetRealValue(BankAccount);
            // Groups the account as 2 characters and then blocks of 4 separated by spaces:
            // "12345678901234567890123456" becomes "12 3456 7890 1234 5678 9012 3456".
            Item.BankAccount = String.IsNullOrEmpty(realBankAccount) ? null : String.Format("{0} {1} {2} {3} {4} {5} {6}", realBankAccount.Substring(0, 2), realBankAccount.Substring(2, 4), realBankAccount.Substring(6, 4),
                                                            realBankAccount.Substring(10, 4), realBankAccount.Substring(14, 4), realBankAccount.Substring(18, 4), realBankAccount.Substring(22));

            if (Item.Type == 1)
            {
                Item.Description2 = ParentsNames;
            }
            else
            {
                Item.Description2 = ShortName;
            }
            Item.Symbol = Symbol;

            // An owner address left blank is saved as null instead of as an empty record.
            if (Item.OwnerAddress.IsEmpty())
            {
                Item.OwnerAddress = null;
            }
            else
            {
                string realOwnerPostCode = GetRealValue(OwnerPostCode);
                Item.OwnerAddress.PostCode = String.IsNullOrEmpty(realOwnerPostCode) ? null : String.Format("{0}-{1}", realOwnerPostCode.Substring(0, 2), realOwnerPostCode.Substring(2));
            }

            // Persists the item with the logged-in identity's company Id and name before
            // base.OnSaving runs; an exception from the service leaves OnSaving without reaching
            // the base.
            _companyService.UpdateCompany(Item, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);

            return base.OnSaving();
        }

        public int CurrentPage
        {
            get { return _currentPage; }
            set { this.SetProperty(ref _currentPage, value, () => CurrentPage); }
        }

        /// <summary>
        /// True when License.Current.Id is greater than zero; it makes Symbol mandatory in
        /// OnValidate.
        /// </summary>
        public bool MultiPoints
        {
            get { return License.Current.Id > 0; }
        }

        /// <summary>
        /// Reads and writes Item.ChangeMainData directly. The setter raises change notifications
        /// for both this property and its inverse DisableMainData, so bindings to either one
        /// update.
        /// </summary>
        public bool EnableMainData
        {
            get
            {
                return Item.ChangeMainData;
            }
            set
            {
                Item.ChangeMainData = value;

                OnPropertyChanged(() => EnableMainData);
                OnPropertyChanged(() => DisableMainData);
            }
        }

        public bool DisableMainData
        {
            get { return !EnableMainData; }
        }

        public string Symbol
        {
            get { return _symbol; }
            set { this.SetProperty(ref _symbol, value, () => Symbol); }
        }

        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, () => Name); }
        }

        public string ShortName
        {
            get { return _shortName; }
            set { this.SetProperty(ref _shortName, value, () => ShortName); }
        }

		public string ParentsNames
        {
            get { return _parentsNames; }
            set { this.SetProperty(ref _parentsNames, value, () => ParentsNames); }
        }

        public string City
        {
            get { return _city; }
            set { this.SetProperty(ref _city, value, () => City); }
        }

        public string PostCode
        {
            get { return _postCode; }
            set { this.SetProperty(ref _postCode, value, () => PostCode); }
        }

        public string OwnerPostCode
        {
            get { return _ownerPostCode; }
            set { this.SetProperty(ref _ownerPostCode, value, () => OwnerPostCode); }
        }

        public string BankAccount
        {
            get { return _bankAccount; }
            set { this.SetProperty(ref _bankAccount, value, () => BankAccount); }
        }

        public string Nip
        {
            get { return _nip; }
            set { this.SetProperty(ref _nip, value, () => Nip); }
        }

        public string Regon
        {
            get { return _regon; }
            set { this.SetProperty(ref _regon, value, () => Regon); }
        }

        /// <summary>
        /// Valid when empty, or when at least five characters remain after trimming. Only the ends
        /// are trimmed, so separators inside the text still count toward the length.
        /// </summary>
        private bool IsValidPostCode(string value)
        {
            string realValue = GetRealValue(value);
            return String.IsNullOrEmpty(realValue) || realValue.Length >= 5;
        }

        /// <summary>
        /// Empty input passes; anything else must pass Iban.IsValid after trimming.
        /// </summary>
        private bool IsValidBankAccount(string value)
        {
            string realValue = GetRealValue(value);
            return String.IsNullOrEmpty(realValue) || Iban.IsValid(realValue);
        }

        private bool IsValidNip(string value)
        {
            string realValue = GetRealValue(value);
            return String.IsNullOrEmpty(realValue) || Gui.Verification.Nip.IsValid(realValue);
        }

        private bool IsValidRegon(string value)
        {
            string realValue = GetRealValue(value);
            return String.IsNullOrEmpty(realValue) || Gui.Verification.Regon.IsValid(realValue);
        }


        /// <summary>
        /// Removes underscores, hyphens and spaces only from the ends, so "12-3__" becomes "12-3".
        /// Null or empty input gives null.
        /// </summary>
        private string GetRealValue(string value)
        {
            return string.IsNullOrEmpty(value) ? null : (value.Trim('_', '-', ' '));
        }
    }


}
