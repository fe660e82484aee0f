/*
 * Builds the frame that writes the printer's header. Each Header becomes one line of formatting
 * tokens followed by its text, and the lines are joined with newlines and sent as the single tx
 * parameter of hdrset, in the format Hdrget reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Hdrset : PosnetFrame
    {
        public Hdrset(IList<Header> headers)
            : base("hdrset", new Parameter("tx", GetFormatedString(headers)))
        {
        }

        /// <summary>
        /// Tokens are emitted in the fixed order w, b, c, u, h, i, so a line with Wide and Center
        /// and the text A&amp;B becomes &amp;w&amp;cA&amp;&amp;B.
        /// </summary>
        private static string GetFormatedString(IList<Header> headers)
        {
            return string.Join(
                "\n",
                headers.Select(x =>
                {
                    var prefix = string.Empty;

                    if (x.Wide)
                    {
                        prefix += "&w";
                    }

                    if (x.Bold)
                    {
                        prefix += "&b";
                    }

                    if (x.Center)
                    {
                        prefix += "&c";
                    }

                    if (x.Underline)
                    {
                        prefix += "&u";
                    }

                    if (x.High)
                    {
                        prefix += "&h";
                    }

                    if (x.Italic)
                    {
                        prefix += "&i";
                    }

                    // A null or empty description yields a line of tokens only; ampersands in the
                    // text are doubled so they are not read as tokens.
                    if (!string.IsNullOrEmpty(x.Description))
                    {
                        prefix += x.Description.Replace("&", "&&");
                    }

                    return prefix;
                })
            );
        }
    }
}
