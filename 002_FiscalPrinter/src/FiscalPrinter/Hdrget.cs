/*
 * Reads the printer's receipt header lines under the command name hdrget and turns the tx text of
 * the reply into a list of Header objects, one per line. Each line carries its formatting as
 * two-character tokens, the same ones Hdrset writes, so the two classes read and write the same
 * text format.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Hdrget : PosnetFrame
    {
        public Hdrget()
            : base("hdrget")
        {
        }

        public IList<Header> Header { get; private set; }

        /// <summary>
        /// Runs the base handling first and then keeps only the tx parameter; if the reply has
        /// none, Header stays null.
        /// </summary>
        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case "tx":
                        this.Header = this.ParseData(parameter.ToString());
                        break;
                }
            }
        }

        private IList<Header> ParseData(string data)
        {
            return data.Split('\n')
                .Select((x, i) =>
                {
                    // A flag is set when its token appears anywhere in the line, not only at its
                    // start, so the order of tokens does not matter.
                    var wide = x.Contains("&w");
                    var bold = x.Contains("&b");
                    var center = x.Contains("&c");
                    var underline = x.Contains("&u");
                    var high = x.Contains("&h");
                    var italic = x.Contains("&i");

                    // Tokens are stripped before the doubled ampersand is collapsed, so a literal
                    // & that was sent as && comes back as one &; for example &w&bSHOP gives Wide,
                    // Bold and Description SHOP.
                    var description = x.Replace("&w", "")
                                        .Replace("&b", "")
                                        .Replace("&c", "")
                                        .Replace("&u", "")
                                        .Replace("&h", "")
                                        .Replace("&i", "")
                                        .Replace("&&", "&");

                    return new Header
                    {
                        Wide = wide,
                        Bold = bold,
                        Center = center,
                        Underline = underline,
                        High = high,
                        Italic = italic,
                        Description = description
                    };
                }).ToList();
        }
    }
}
