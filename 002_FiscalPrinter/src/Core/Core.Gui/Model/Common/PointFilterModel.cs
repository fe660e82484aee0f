/*
 * Adds one criterion to every filter built on it: IdCompany must equal the company id of the
 * logged-in identity. It is added after the base creates a new list and clears the description.
 */
using System.Collections.Generic;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Model.Common
{
    /// <summary>
    /// Filtr danych bieżącego punktu obsługi klienta.
    /// </summary>
    public abstract class PointFilterModel : FilterModel
    {
        public override IList<ICriterion> BuildCriterions()
        {
            IList<ICriterion> criterions = base.BuildCriterions();
            criterions.Add(Expression.Eq("IdCompany", PrincipalHelper.Identity.Company.Id));
            return criterions;
        }
    }
}
