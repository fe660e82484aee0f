/*
 * Frame for the periodicrepbydates command, which takes start and end dates and a summary flag.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Periodicrepbydates : PosnetFrame
    {
        public Periodicrepbydates(DateTime from, DateTime to, bool summary)
            : base("periodicrepbydates", new Parameter("fd", from), new Parameter("td", to), new Parameter("su", summary))
        {
        }
    }
}
