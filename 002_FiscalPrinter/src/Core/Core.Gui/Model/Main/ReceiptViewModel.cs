/*
 * Collects one receipt item: a name, a quantity, a price and a VAT rate chosen from the rates
 * defined in the printer. Show rebuilds the rate list and resets the VAT rate and the quantity
 * before opening the dialog. OnValidate requires a name and a positive quantity and price.
 */
using Ellenia.Core.Gui.FiscalPrinter;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno wydruku paragonu z jedną pozycją
    /// </summary>
    public class ReceiptViewModel : DialogModel
    {
        private string _name;
        private int _quantity;
        private decimal _price;
        private decimal _vat;

        public ReceiptViewModel()
            : base(new ReceiptView())
        {
        }

        public bool Show(VatRates vatRates)
        {
            // Empty rate slots are dropped and repeated rates are merged, which keeps ToDictionary
            // from failing on a duplicate key. A negative rate is labelled "zw" and the others get
            // two decimals, so 23 shows as 23.00 in a culture that uses a dot.
            VatValues = vatRates.ToList().Where(x => x.HasValue).Select(x => x.Value).Distinct()
                .ToDictionary(x => x, x => x < 0.0M ? "zw" : x.ToString("N2"));
            // Defaults to the first rate the dictionary enumerates, or 0 when the printer defines
            // none; Name and Price keep any values from an earlier Show.
            Vat = VatValues.Keys.FirstOrDefault();
            Quantity = 1;
            return Show();
        }

        /// <summary>
        /// Stawki VAT zdefiniowane w drukarce (-1 = zw)
        /// </summary>
        public IDictionary<decimal, string> VatValues { get; set; }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, () => Name); }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { SetProperty(ref _quantity, value, () => Quantity); }
        }

        public decimal Price
        {
            get { return _price; }
            set { SetProperty(ref _price, value, () => Price); }
        }

        public decimal Vat
        {
            get { return _vat; }
            set { SetProperty(ref _vat, value, () => Vat); }
        }

        protected override bool OnValidate(int page)
        {
            Validate(() => Name, x => string.IsNullOrWhiteSpace(x), "Nazwa towaru nie może być pusta");
            Validate(() => Quantity, x => x <= 0, "Ilość musi być większa od zera");
            Validate(() => Price, x => x <= 0.0M, "Cena musi być większa od zera");
            return base.OnValidate(page);
        }
    }
}
