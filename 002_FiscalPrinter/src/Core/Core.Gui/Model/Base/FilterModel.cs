using System.Collections.Generic;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Bazowa klasa filtrów list: buduje kryteria i ich opis do wydruku.
    /// </summary>
    public abstract class FilterModel : ViewModel
    {
        private string _criterionDescription;

        /// <summary>
        /// Pobiera lub ustala opis zastosowanych kryteriów.
        /// </summary>
        public string CriterionDescription
        {
            get { return _criterionDescription; }
            set { SetProperty(ref _criterionDescription, value, () => CriterionDescription); }
        }

        /// <summary>
        /// Tworzy nową listę kryteriów i zeruje ich opis; klasy pochodne dopisują swoje kryteria.
        /// </summary>
        public virtual IList<ICriterion> BuildCriterions()
        {
            CriterionDescription = string.Empty;
            return new List<ICriterion>();
        }

        /// <summary>
        /// Czyści kryteria filtra.
        /// </summary>
        public virtual void ClearCriterions()
        {
            CriterionDescription = string.Empty;
        }
    }
}
