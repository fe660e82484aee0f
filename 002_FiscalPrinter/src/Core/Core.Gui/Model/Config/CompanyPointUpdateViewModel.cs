/*
 * Dialog model for editing a company point's symbol, city and post code. OnInitialize resolves the
 * company service and copies the item's values into bindable properties, stripping dashes from the
 * post code. OnValidate checks those properties, and OnSaving writes them back onto the item,
 * rebuilds the post code as two characters, a dash and the rest, then sends the update with the
 * signed-in identity's company id and name.
 */
using System;
using Ellenia.Core.Gui.Converters;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Config;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Gui.Model.Config
{
    public class CompanyPointUpdateViewModel : DialogModel<Services.Model.Config.Company>
    {
        #region Fields

        private const Int32 MINIMUM_POST_CODE_LENGTH = 5;
        /// <summary>
        /// Placeholder and separator characters left by the input mask; they are trimmed only from
        /// the ends of the value.
        /// </summary>
        private static readonly Char[] MASK_TRIM_CHARS = { '_', '-', ' ' };

        private ICompanyService _companyService;

        private string _symbol;
        private string _city;
        private string _postCode;

        #endregion

        #region Constructors

        public CompanyPointUpdateViewModel()
            : this(new Company())
        {
            this.Item.Address.Street = CharacterCasingConverter.ApplyCharacterCasing(this.Item.Address.Street);
        }

        public CompanyPointUpdateViewModel(Company item) : base(new CompanyPointUpdateView())
        {
            item.Address.Street = CharacterCasingConverter.ApplyCharacterCasing(item.Address.Street);
            this.Item = item;
        }
        #endregion

        #region Overrides
        protected override void OnInitialize()
        {
            this._companyService = ServiceLocator.GetService<ICompanyService>();

            this.Symbol = this.Item.Symbol;
            this.City = CharacterCasingConverter.ApplyCharacterCasing(this.Item.Address.City);
            // The stored dash is removed so the masked box gets bare characters, and a blank or
            // whitespace-only code becomes null.
            this.PostCode = String.IsNullOrWhiteSpace(this.Item.Address.PostCode) ? null : this.Item.Address.PostCode.Replace("-", "");
            base.OnInitialize();
        }
        protected override bool OnValidate(Int32 page)
        {
            this.Validate(() => this.Symbol, x => String.IsNullOrWhiteSpace(x), "Symbol nie może być pusty");
            this.Validate(() => this.City, x => String.IsNullOrWhiteSpace(x), "Miejscowość nie może być pusta");
            // An empty code passes and only a partly filled one fails; for example "123__" trims
            // to "123", whose 3 characters are below the minimum of 5.
            this.Validate(() => this.PostCode, x => !this.IsValidPostCode(x), "Niepoprawny numer kodu pocztowego");
            return base.OnValidate(page);
        }

        protected override bool OnSaving()
        {
            this.Item.Symbol = this.Symbol;
            this.Item.Address.City = this.City;
            // Validation has already ensured this is null or at least 5 characters long, so the
            // Substring calls below have enough input.
            String postCode = GetRealValue(this.PostCode);
            // For example "12345" is stored as "12-345", while an empty entry clears the post code
            // to null.
            this.Item.Address.PostCode = String.IsNullOrEmpty(postCode) ? null : $"{postCode.Substring(0, 2)}-{postCode.Substring(2)}";
            // Relies on the service resolved in OnInitialize, so saving must come after
            // initialization.
            this._companyService.UpdateCompany(this.Item, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
            return base.OnSaving();
        }

        #endregion

        #region Properties

        public String Symbol
        {
            get => this._symbol;
            set => this.SetProperty(ref this._symbol, value, () => this.Symbol);
        }

        public String City
        {
            get => this._city;
            set => this.SetProperty(ref this._city, value, () => this.City);
        }

        public String PostCode
        {
            get => this._postCode;
            set => this.SetProperty(ref this._postCode, value, () => this.PostCode);
        }

        #endregion

        #region Methods
        private Boolean IsValidPostCode(String value)
        {
            String realValue = this.GetRealValue(value);
            return String.IsNullOrEmpty(realValue) || realValue.Length >= MINIMUM_POST_CODE_LENGTH;
        }

        /// <summary>
        /// Returns null for null or empty input; interior mask characters are kept because Trim
        /// only cuts from the ends.
        /// </summary>
        private String GetRealValue(String value)
        {
            return String.IsNullOrEmpty(value) ? null : value.Trim(MASK_TRIM_CHARS);
        }
        #endregion
    }
}
