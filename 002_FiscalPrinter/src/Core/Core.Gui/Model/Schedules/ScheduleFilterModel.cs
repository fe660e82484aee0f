/*
 * Builds query criteria for open schedule entries from the user's filter fields, on top of the
 * criteria that PointFilterModel produces. Each field that is set adds one criterion and appends a
 * label to CriterionDescription. Status picks a date window relative to today. ClearCriterions
 * resets the fields declared here before the base class clears its own.
 */
using System;
using System.Collections.Generic;
using Ellenia.Core.Gui.Model.Common;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Model.Schedules
{
    public class ScheduleFilterModel : PointFilterModel
    {
        #region Members
        private int _status;
        private string _contractNo;
        private string _description;
        #endregion

        #region Constructor
        public ScheduleFilterModel()
        {
            // Status 1 is the default, so a new filter keeps only entries with ActionDate before
            // tomorrow, which includes overdue ones.
            Status = 1; // domyślnie zaplanowane na dziś
        }
        #endregion

        #region Properties
        public int Status
        {
            get { return _status; }
            set
            {
                SetProperty<int>(ref _status, value, () => Status);
            }
        }

        public string ContractNo
        {
            get { return _contractNo; }
            set
            {
                SetProperty<string>(ref _contractNo, value, () => ContractNo);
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

        /// <summary>
        /// The dictionary is built anew on every read. Its keys are the Status values that
        /// BuildCriterions understands, and its values supply the Status label in
        /// CriterionDescription.
        /// </summary>
        public Dictionary<int, string> Statuses
        {
            get
            {
                return new Dictionary<int, string>
                    {
                        {0, ""},
                        {1, "Zaplanowane na dziś"},
                        {2, "Tylko zaległe"},
                        {3, "Tylko przyszłe"}
                    };
            }
        }
        #endregion

        #region PointFilterModel members
        public override System.Collections.Generic.IList<ICriterion> BuildCriterions()
        {
            IList<ICriterion> criterions = base.BuildCriterions();

            // Only entries with Closed false pass; ScheduleHistoryFilterModel applies the opposite
            // condition.
            criterions.Add(Expression.Eq("Closed", false));

            if (!string.IsNullOrEmpty(Description))
            {
                criterions.Add(Expression.MultiLike("Description", Description));
                CriterionDescription += string.Format("  Opis: {0}", Description);
            }
            
            if (!string.IsNullOrEmpty(ContractNo))
            {
                // The contract number is wrapped together with the prefix from GetPrefix before it
                // is handed to Like.
                criterions.Add(Expression.Like("ContractNo", new Number(this.ContractNo, this.GetPrefix())));
                CriterionDescription += string.Format("  Numer umowy: {0}", ContractNo);
            }

            // Every bound uses midnight of today's date. Example for today the 10th: 1 keeps
            // ActionDate before the 11th 00:00 (today plus overdue), 2 keeps it before the 10th
            // 00:00, and 3 keeps it from the 11th 00:00 on. Status 0, or any other value, adds no
            // date criterion.
            switch (Status)
            {
                case 1: // Zaplanowane na dziś
                    criterions.Add(Expression.Lt("ActionDate", DateTime.Today.AddDays(1)));
                    break;
                case 2: // Tylko zaległe
                    criterions.Add(Expression.Lt("ActionDate", DateTime.Today));
                    break;
                case 3: // Tylko przyszłe
                    criterions.Add(Expression.Ge("ActionDate", DateTime.Today.AddDays(1)));
                    break;
            }

            // The label is looked up in Statuses, so any positive Status must be one of its keys.
            if(Status > 0)
            {
                CriterionDescription += string.Format("  Status: {0}", Statuses[Status]);
            }
            return criterions;
        }

        public override void ClearCriterions()
        {
            // Zero means no date window, unlike the constructor default of 1.
            Status = 0;
            ContractNo = null;
            Description = null;
            base.ClearCriterions();
        }

        private string GetPrefix()
        {
            return "%";
        }
        #endregion
    }
}
