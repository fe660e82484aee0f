/*
 * Frame for the scnt command. It reads the bn field of the response into ReceiptNo, which stays
 * null when the response has no such field.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Scnt : PosnetFrame
    {
        public Scnt()
            : base("scnt")
        {
        }

        public string ReceiptNo { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    // Stored exactly as the printer returns it, with no number parsing.
                    case "bn":
                        this.ReceiptNo = parameter.ToString();
                        break;
                }
            }
        }
    }
}
