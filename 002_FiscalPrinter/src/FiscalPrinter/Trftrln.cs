/*
 * Frame for one trftrln line, made of an id and its text.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Trftrln : PosnetFrame
    {
        public Trftrln(int id, string text)
            : base("trftrln", new Parameter("id", id), new Parameter("na", text))
        {
        }
    }
}
