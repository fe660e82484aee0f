/*
 * Frame that sends a total in whole grosze together with a footer flag.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trend : PosnetFrame
    {
        public Trend(decimal total, bool footerEnd)
            : base("trend", new Parameter("to", (int)(total * 100)), new Parameter("fe", footerEnd))
        {
        }
    }
}
