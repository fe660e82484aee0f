/*
 * Frame for the vatset command. It sends up to seven rates under the ids va to vg, followed by
 * today's date as da.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Vatset : PosnetFrame
    {
        public Vatset(VatRates rates)
            : base("vatset", GetParameters(rates))
        {
        }

        private static Parameter[] GetParameters(VatRates rates)
        {
            // Only seven ids exist, so rates.ToList(7) must return at most seven entries.
            var ids = new[] { "va", "vb", "vc", "vd", "ve", "vf", "vg" };

            return rates.ToList(7)
                .Select((x, i) => new Parameter(ids[i], x == null ? "101" : x == -1 ? "100" : x.Value.ToString("0.##", CultureInfo.InvariantCulture)))
                .Concat(new[] { new Parameter("da", DateTime.Today) })
                .ToArray();
        }
    }
}
