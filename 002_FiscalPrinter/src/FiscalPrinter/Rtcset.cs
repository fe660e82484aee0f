/*
 * Frame that sets the printer clock, sending the date with minutes.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Rtcset : PosnetFrame
    {
        public Rtcset(DateTime date)
            : base("rtcset", new Parameter("da", date, true))
        {
        }
    }
}
