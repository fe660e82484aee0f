/*
 * Requests the printer's VAT rate table and stores it in Rates once a checked reply arrives. The
 * base frame sends the vatget command with no parameters, and OnResponse maps each rate field, va
 * through vg, onto the matching VatRates property.
 */
using System;
using System.Globalization;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Vatget : PosnetFrame
    {
        public Vatget()
            : base("vatget")
        {
        }

        public VatRates Rates { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            // Converts a rate string written with a decimal comma, so 23,00 becomes 23. The two
            // exact values 100,00 and 101,00 are mapped to -1 and null instead of being parsed,
            // and any other non-numeric text makes decimal.Parse throw.
            Func<string, decimal?> value = x =>
            {
                switch (x)
                {
                    case "100,00":
                        return -1;
                    case "101,00":
                        return null;
                    default:
                        return decimal.Parse(x.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
            };

            // Fields with other ids are ignored, and a rate missing from the reply is left unset
            // by this loop.
            var vatRates = new VatRates();

            foreach (var parameter in parameters)
            {
                var val = parameter.ToString();

                switch (parameter.Id)
                {
                    case "va":
                        vatRates.Vat_A = value(val);
                        break;
                    case "vb":
                        vatRates.Vat_B = value(val);
                        break;
                    case "vc":
                        vatRates.Vat_C = value(val);
                        break;
                    case "vd":
                        vatRates.Vat_D = value(val);
                        break;
                    case "ve":
                        vatRates.Vat_E = value(val);
                        break;
                    case "vf":
                        vatRates.Vat_F = value(val);
                        break;
                    case "vg":
                        vatRates.Vat_G = value(val);
                        break;
                }
            }

            this.Rates = vatRates;
        }
    }
}
