/*
 * Frame for the dailyrep command, dated with the day on which the frame is built.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Dailyrep : PosnetFrame
    {
        public Dailyrep()
            : base("dailyrep", new Parameter("da", DateTime.Today))
        {
        }
    }
}
