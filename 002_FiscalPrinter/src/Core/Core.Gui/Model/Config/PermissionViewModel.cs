/*
 * Bindable item pairing a permission id and name with a checked flag that notifies the view when
 * it changes.
 */
using Ellenia.Core.Gui.Model.Base;

namespace Ellenia.Core.Gui.Model.Config
{
    public class PermissionViewModel : ViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }

        private bool _checked;
        public bool Checked
        {
            get { return _checked; }
            set { SetProperty(ref _checked, value, () => Checked); }
        }
    }
}
