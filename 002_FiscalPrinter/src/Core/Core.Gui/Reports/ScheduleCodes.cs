/*
 * Maps a schedule entry to report codes under the "ter" prefix: action date, date, contract number
 * in short and full form, and description. A missing contract number gives a null full form.
 */
using System.Collections.Generic;

namespace Ellenia.Core.Gui.Reports
{
    public class ScheduleCodes : Codes<Services.Model.ScheduleView>
    {
        public ScheduleCodes()
            : base("ter")
        {
        }

        protected override IDictionary<string, object> GetCodes(Services.Model.ScheduleView item)
        {
            return new Dictionary<string, object> {
                    { "akcja", item.ActionDate },
                    { "data", item.Date },
                    { "nr_umowy", item.ContractNo },
                    { "nr_umowy_dl", item.ContractNo?.ToFullString() },
                    { "opis", item.Description },
                };
        }
    }
}
