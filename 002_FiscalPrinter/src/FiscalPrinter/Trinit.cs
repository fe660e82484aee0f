/*
 * Frame for the trinit command, which carries the block-mode flag.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trinit : PosnetFrame
    {
        public Trinit(bool blockMode)
            : base("trinit", new Parameter("bm", blockMode))
        {
        }
    }
}
