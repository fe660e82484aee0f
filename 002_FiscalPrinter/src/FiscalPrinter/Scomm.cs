/*
 * Frame for the scomm command. It reads the fs field into FiscalMode and the ts field into
 * TransactionMode, and ignores every other field.
 */
namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Scomm : PosnetFrame
    {
        public Scomm()
            : base("scomm")
        {
        }

        public bool FiscalMode { get; private set; }

        public int TransactionMode { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case "fs":
                        this.FiscalMode = parameter.ToBoolean();
                        break;
                    case "ts":
                        // int.Parse throws a FormatException when ts is not an integer, and that
                        // exception leaves OnResponse. Without a ts field, TransactionMode stays
                        // 0.
                        this.TransactionMode = int.Parse(parameter.ToString());
                        break;
                }
            }
        }
    }
}
