/*
 * Builds the query filter for the scheme list: schemes shared by all companies (IdCompany 0) or
 * owned by the logged-in company, with an optional substring match on Name and an optional active
 * or inactive filter. Status 0 adds no activity criterion, 1 keeps only active, and 2 keeps only
 * inactive schemes. ClearCriterions restores Name to null and Status to 0.
 */
using Ellenia.Core.Gui.Model.Base;
using System.Collections.Generic;
using Ellenia.Core.Services.Model.Criteria;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Model.Config
{
    public class SchemesFilterModel : FilterModel
    {
        private string _name;
        private int _status;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, () => Name);
            }
        }

        public IDictionary<int, string> Statuses
        {
            get
            {
                return new Dictionary<int, string>
                {
                    {0, "" },
                    {1, "Tylko aktywne"},
                    {2, "Tylko nieaktywne"}
                };
            }
        }

        public int Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value, () => Status); }
        }

        public override IList<ICriterion> BuildCriterions()
        {
            var criterions = base.BuildCriterions();
            var id = PrincipalHelper.Identity;
            // This company criterion is added on every call, even after ClearCriterions.
            criterions.Add(Expression.In("IdCompany", new int[] { 0, id.Company.Id }));
            if (!string.IsNullOrEmpty(Name))
            {
                // Name is wrapped in '%' on both sides, so "kup" matches any name containing
                // "kup".
                criterions.Add(Expression.Like("Name", "%" + Name + "%"));
            }

            switch (Status)
            {
                case 1:
                    criterions.Add(Expression.Eq("IsActive", true));
                    break;
                case 2:
                    criterions.Add(Expression.Eq("IsActive", false));
                    break;
            }

            return criterions;
        }

        public override void ClearCriterions()
        {
            base.ClearCriterions();
            Name = null; 
            Status = 0;
        }
    }
}
