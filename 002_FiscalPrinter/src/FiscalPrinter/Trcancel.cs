/*
 * Frame with no parameters that sends the trcancel command.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trcancel : PosnetFrame
    {
        public Trcancel()
            : base("trcancel")
        {
        }
    }
}
