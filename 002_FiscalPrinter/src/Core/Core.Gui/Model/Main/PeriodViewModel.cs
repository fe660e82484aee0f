/*
 * Picks a report date range, defaulting to the whole previous month, and rejects an end date
 * before the start date.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Main;
using System;

namespace Ellenia.Core.Gui.Model.Main
{
    /// <summary>
    /// Okno wyboru okresu raportu drukarki fiskalnej
    /// </summary>
    public class PeriodViewModel : DialogModel
    {
        private DateTime _fromDate;
        private DateTime _toDate;

        public PeriodViewModel()
            : base(new PeriodView())
        {
            // domyślnie poprzedni miesiąc
            ToDate = DateTime.Today.AddDays(-DateTime.Today.Day);
            // If today is the 15th, ToDate steps back 15 days to the last day of the previous
            // month, and FromDate then steps back ToDate.Day - 1 more days to that month's 1st.
            FromDate = ToDate.AddDays(1 - ToDate.Day);
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { SetProperty(ref _fromDate, value, () => FromDate); }
        }

        public DateTime ToDate
        {
            get { return _toDate; }
            set { SetProperty(ref _toDate, value, () => ToDate); }
        }

        protected override bool OnValidate(int page)
        {
            // Equal dates pass, so a single-day range is allowed.
            Validate(() => ToDate, x => x < FromDate, "Data końcowa nie może być wcześniejsza od początkowej");
            return base.OnValidate(page);
        }
    }
}
