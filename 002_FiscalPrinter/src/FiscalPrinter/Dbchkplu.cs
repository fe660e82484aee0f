/*
 * Frame for the dbchkplu command. It sends a VAT index and a name, and reads the bl and vv fields
 * of the response into Blocked and VatDesc.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Dbchkplu : PosnetFrame
    {
        public Dbchkplu(int vatIdx, string name)
            : base("dbchkplu", new Parameter("vt", vatIdx), new Parameter("na", name))
        {
        }

        public bool Blocked { get; private set; }

        public string VatDesc { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            // Unknown ids are ignored. A field missing from the response leaves its property at
            // its default: false for Blocked and null for VatDesc.
            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case "bl":
                        this.Blocked = parameter.ToBoolean();
                        break;
                    case "vv":
                        this.VatDesc = parameter.ToString();
                        break;
                }
            }
        }
    }
}
