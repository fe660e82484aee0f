/*
 * Describes the calendar day that lies Days after StartDate, reporting whether it falls on a
 * weekend and giving its Polish weekday name. Every property recomputes that date on each read, so
 * a change to StartDate or Days shows up immediately.
 */
using System;

namespace Ellenia.Core.Gui.Model.Base {
    public class DayInfo {
        public DateTime StartDate { get; set; }
        public int Days { get; set; }

        public bool IsWeekend {
            get {
                return IsSunday || IsSaturday;
            }
        }
        /// <summary>
        /// For example, with StartDate on a Monday and Days = 5 the date is a Saturday, so
        /// IsSaturday and IsWeekend are true and DayOfWeekDesc returns "sobota".
        /// </summary>
        public bool IsSunday {
            get {
                return StartDate.AddDays(Days).DayOfWeek == DayOfWeek.Sunday;
            }
        }
        public bool IsSaturday {
            get {
                return StartDate.AddDays(Days).DayOfWeek == DayOfWeek.Saturday;
            }
        }

        public string DayOfWeekDesc {
            get {
                switch (StartDate.AddDays(Days).DayOfWeek)
                {
                    case DayOfWeek.Monday: return "poniedz.";
                    case DayOfWeek.Tuesday: return "wtorek";
                    case DayOfWeek.Wednesday: return "środa";
                    case DayOfWeek.Thursday: return "czwartek";
                    case DayOfWeek.Friday: return "piątek";
                    case DayOfWeek.Saturday: return "sobota";
                    case DayOfWeek.Sunday: return "niedziela";
                    // Reached only for a DayOfWeek value outside the seven named days.
                    default: return "";
                }
            }
        }
    }
}
