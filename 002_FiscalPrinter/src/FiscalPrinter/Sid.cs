/*
 * Asks the printer to identify itself. After the reply, Name and Version hold the raw nm and vr
 * values and stay null when the reply lacks them; PosnetPrinter.Initialize returns Name as the
 * device name.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Sid : PosnetFrame
    {
        public Sid()
            : base("sid")
        {
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case "nm":
                        this.Name = parameter.ToString();
                        break;
                    case "vr":
                        this.Version = parameter.ToString();
                        break;
                }
            }
        }
    }
}
