/*
 * Frame with no parameters that sends the trftrend command.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trftrend : PosnetFrame
    {
        public Trftrend()
            : base("trftrend")
        {
        }
    }
}
