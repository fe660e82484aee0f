/*
 * Runs a dialog for picking one scheme type from a supplied list and pre-selects the first entry
 * when it opens. SchemeType returns the first entry whose IsChecked is true, or null if none is.
 */
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View.Config;

namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// edycja modelu
    /// </summary>
    public class SchemesSelectionViewModel : DialogModel
    {
        public SchemesSelectionViewModel(IList<SchemaTypeViewModel> types)
            : base(new SchemesSelectionView())
        {
            SchemeTypes = types;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // First throws InvalidOperationException when the list is empty, so callers must pass
            // at least one type.
            SchemeTypes.First().IsChecked = true;
        }

        public SchemaTypeViewModel SchemeType
        {
            get
            {
                return SchemeTypes.Where(x => x.IsChecked).FirstOrDefault();
            }
        }

        public IList<SchemaTypeViewModel> SchemeTypes { get; set; }
    }
}
