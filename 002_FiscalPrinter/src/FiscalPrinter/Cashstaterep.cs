/*
 * Frame with no parameters that sends the cashstaterep command.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Cashstaterep : PosnetFrame
    {
        public Cashstaterep()
            : base("cashstaterep")
        {
        }
    }
}
