/*
 * Shows a dialog with one rate row per symbol from A to G, built from the previous rates. After
 * editing, the new values are read back by symbol into a VatRates object.
 */
using Ellenia.Core.Gui.FiscalPrinter;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.FiscalPrinter;
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Gui.Model.FiscalPrinter
{
    public class VatRatesViewModel : DialogModel
    {
        private readonly int _savePtuMethodSetting;

        public VatRatesViewModel(int savePtuMethodSetting) : base(new VatRatesView())
        {
            _savePtuMethodSetting = savePtuMethodSetting;
        }

        /// <summary>
        /// Old rates are matched to A–G by position, so more than seven entries would index past
        /// symbols. With fewer entries, the missing symbols have no row, and GetRate throws for
        /// them.
        /// </summary>
        public bool Show(IList<decimal?> oldVatRates, string description)
        {
            Description = description;
            var symbols = new[] {"A", "B", "C", "D", "E", "F", "G"};
            VatRates = oldVatRates.Select((x, i) =>
                                          {
                                              const int notTaxedValue = -1;

                                              // The last row, G, is read-only when the setting is
                                              // 0. If G's old value is null, its new value
                                              // defaults to -1, which is shown as "zw". Old values
                                              // show negative numbers as "zw" and others in N2
                                              // format.
                                              return new VatRateViewModel
                                                         {
                                                             ReadOnly = _savePtuMethodSetting == 0 && i == (symbols.Length - 1),
                                                             Symbol = symbols[i],
                                                             OldValue = x.HasValue ? x.Value < 0.0M ? "zw" : x.Value.ToString("N2") : null,
                                                             NewValue = !x.HasValue && i == (symbols.Length - 1) ? notTaxedValue : x
                                                         };
                                          }).ToList();
            return Show();
        }

        public IList<VatRateViewModel> VatRates { get; set; }

        public string Description { get; set; }

        public VatRates GetVatRates()
        {
            return new VatRates
                       {
                           Vat_A = GetRate("A"),
                           Vat_B = GetRate("B"),
                           Vat_C = GetRate("C"),
                           Vat_D = GetRate("D"),
                           Vat_E = GetRate("E"),
                           Vat_F = GetRate("F"),
                           Vat_G = GetRate("G"), 
                       };
        }

        /// <summary>
        /// Returns the NewValue of the row with this symbol; First throws if no row has it.
        /// </summary>
        private decimal? GetRate(string symbol)
        {
            return VatRates.Where(x => x.Symbol == symbol).Select(x => x.NewValue).First();
        }
    }
}
