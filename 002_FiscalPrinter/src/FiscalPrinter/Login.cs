/*
 * Login frame that sends the cashier name, cash-register number and print flag.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Login : PosnetFrame
    {
        public Login(string name, string cashNo, bool print)
            : base("login", new Parameter("na", name), new Parameter("nk", cashNo), new Parameter("dr", print))
        {
        }
    }
}
