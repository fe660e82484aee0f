/*
 * Describes one selectable scheme type, with its numeric type, label and an add flag, plus a
 * notifying IsChecked flag that SchemesSelectionViewModel reads to find the chosen type.
 */
using System;
using Ellenia.Core.Gui.Model.Base;

namespace Ellenia.Core.Gui.Model.Config
{
    public class SchemaTypeViewModel : ViewModel
    {
        public SchemaTypeViewModel(int type, string description, bool canAdd)
        {
            Type = type;
            Description = description;
            CanAdd = canAdd;
        }

        public int Type { get; set; }

        public string Description { get; set; }

        public bool CanAdd { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetProperty(ref _isChecked, value, () => IsChecked); }
        }
    }
}
