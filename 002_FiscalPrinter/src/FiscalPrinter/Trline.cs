/*
 * Frame for one trline line. Money values are sent as whole grosze, and the quantity is sent as
 * text.
 */
using System.Globalization;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trline : PosnetFrame
    {
        public Trline(ReceiptItem item, int vatIdx)
            : base(
                "trline",
                new Parameter("na", item.GetName(40)),
                new Parameter("vt", vatIdx),
                new Parameter("pr", (int)(item.Price * 100)),
                new Parameter("il", item.Quantity.ToString("0.###", CultureInfo.InvariantCulture)),
                new Parameter("wa", (int)(item.Total * 100)),
                new Parameter("jm", item.Unit))
        {
        }
    }
}
