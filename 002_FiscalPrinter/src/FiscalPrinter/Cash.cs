/*
 * Frame that sends an amount as whole grosze together with a deposit flag.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Cash : PosnetFrame
    {
        public Cash(decimal amount, bool deposit)
            : base("cash", new Parameter("kw", (int)(amount * 100)), new Parameter("wp", deposit))
        {
        }
    }
}
