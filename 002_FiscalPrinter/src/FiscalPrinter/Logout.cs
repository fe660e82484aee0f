/*
 * Logout frame that sends the cashier name and cash-register number.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Logout : PosnetFrame
    {
        public Logout(string name, string cashNo)
            : base("logout", new Parameter("na", name), new Parameter("nk", cashNo))
        {
        }
    }
}
