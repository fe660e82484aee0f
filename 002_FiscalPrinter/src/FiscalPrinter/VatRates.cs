/*
 * Holds the printer's seven VAT slots, A to G, each a rate or null, and maps between rates, slot
 * letters and slot positions. All lookups go through Items, so they share its fixed A-to-G order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class VatRates
    {
        public decimal? Vat_A { get; set; }
        public decimal? Vat_B { get; set; }
        public decimal? Vat_C { get; set; }
        public decimal? Vat_D { get; set; }
        public decimal? Vat_E { get; set; }
        public decimal? Vat_F { get; set; }
        public decimal? Vat_G { get; set; }

        /// <summary>
        /// A new dictionary is built from the properties on every access; the positions used by
        /// ToList and GetPtuIdx rely on its entries coming back in insertion order.
        /// </summary>
        private IDictionary<string, decimal?> Items
        {
            get
            {
                return new Dictionary<string, decimal?>
                {
                    { "A", this.Vat_A },
                    { "B", this.Vat_B },
                    { "C", this.Vat_C },
                    { "D", this.Vat_D },
                    { "E", this.Vat_E },
                    { "F", this.Vat_F },
                    { "G", this.Vat_G }
                };
            }
        }

        public IList<decimal?> ToList(int count = 7)
        {
            return this.Items.Values.Take(count).ToList();
        }

        /// <summary>
        /// Returns the first letter holding vatRate, skipping ptu when another letter also matches.
        /// ptu itself is returned only when no other slot matches, and null when no slot holds the
        /// rate. With A=23 and G=0, GetPtu(0, "G") gives G, but adding E=0 makes it E.
        /// </summary>
        public string GetPtu(decimal vatRate, string ptu = null)
        {
            string result = null;

            foreach (var item in this.Items)
            {
                if (item.Value == vatRate)
                {
                    if (item.Key != ptu)
                    {
                        return item.Key;
                    }
                    result = item.Key;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps A to 0 through G to 6; an unknown or null letter makes First throw.
        /// </summary>
        public int GetPtuIdx(string ptu)
        {
            return this.Items.Select((x, i) => new { Index = i, Key = x.Key }).First(x => x.Key == ptu).Index;
        }

        /// <summary>
        /// Returns null both for an unknown letter and for a known slot that has no rate.
        /// </summary>
        public decimal? GetVatRate(string ptu)
        {
            if (this.Items.ContainsKey(ptu))
            {
                return this.Items[ptu];
            }

            return null;
        }
    }
}
