/*
 * Reads the printer's clock: the da parameter of the rtcget reply is parsed as a date with hours
 * and minutes into Date, which stays DateTime.MinValue if the reply lacks it. A value in any other
 * format makes ParseExact throw.
 */
using System;

namespace Ellenia.Core.Gui.FiscalPrinter
{
    public class Rtcget : PosnetFrame
    {
        public Rtcget()
            : base("rtcget")
        {
        }

        public DateTime Date { get; private set; }

        protected override void OnResponse(Parameter[] parameters)
        {
            base.OnResponse(parameters);

            foreach (var parameter in parameters)
            {
                switch (parameter.Id)
                {
                    case "da":
                        this.Date = parameter.ToDateTime();
                        break;
                }
            }
        }
    }
}
