/*
 * Frame for the monthlyrep command, which takes a date and a summary flag.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Monthlyrep : PosnetFrame
    {
        public Monthlyrep(DateTime date, bool summary)
            : base("monthlyrep", new Parameter("da", date), new Parameter("su", summary))
        {
        }
    }
}
