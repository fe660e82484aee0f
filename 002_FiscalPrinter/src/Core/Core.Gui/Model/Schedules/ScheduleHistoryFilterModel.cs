/*
 * Builds query criteria for closed schedule entries, adding an optional description match and an
 * optional inclusive date range on Date to the PointFilterModel criteria. Each criterion added
 * also appends a label to CriterionDescription. ClearCriterions empties the three fields before
 * calling the base.
 */
using System;
using System.Collections.Generic;
using Ellenia.Core.Gui.Model.Common;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Model.Schedules
{
    public class ScheduleHistoryFilterModel : PointFilterModel
    {
        #region Members
        private DateTime? _fromDate;
        private DateTime? _toDate;
        private string _description;
        #endregion
        
        #region Properties
        public DateTime? FromDate
        {
            get { return _fromDate; }
            set
            {
                SetProperty<DateTime?>(ref _fromDate, value, () => FromDate);
            }
        }

        public DateTime? ToDate
        {
            get { return _toDate; }
            set
            {
                SetProperty<DateTime?>(ref _toDate, value, () => ToDate);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                SetProperty<string>(ref _description, value, () => Description);
            }
        }

        #endregion

        #region PointFilterModel members
        public override System.Collections.Generic.IList<ICriterion> BuildCriterions()
        {
            IList<ICriterion> criterions = base.BuildCriterions();

            // Only entries with Closed true pass, the counterpart of ScheduleFilterModel's
            // open-only filter.
            criterions.Add(Expression.Eq("Closed", true));

            if (!string.IsNullOrEmpty(Description))
            {
                criterions.Add(Expression.MultiLike("Description", Description));
                CriterionDescription += string.Format("  Opis: {0}", Description);
            }

            if (FromDate != null)
            {
                // Ge makes FromDate an inclusive lower bound.
                criterions.Add(Expression.Ge("Date", FromDate.Value));
                CriterionDescription += string.Format("  Od daty: {0}", FromDate.Value.ToShortDateString());
            }
            if (ToDate != null)
            {
                // Adding a day and using Lt keeps the whole ToDate day. For example, ToDate the
                // 10th gives Date before the 11th 00:00, so entries timed at any hour of the 10th
                // still match.
                criterions.Add(Expression.Lt("Date", ToDate.Value.AddDays(1)));
                CriterionDescription += string.Format("  Do daty: {0}", ToDate.Value.ToShortDateString());
            }

            return criterions;
        }

        public override void ClearCriterions()
        {
            FromDate = null;
            ToDate = null;
            Description = null;
            base.ClearCriterions();
        }
        #endregion
    }
}
