// Stand-in for the third-party VIBlend WPF control library (VIBlend.WPF.Editors, VIBlend.WPF.Controls.MaskEditor).
// CompanyPointUpdateView.xaml only places the control and attaches GotFocus, so a plain TextBox is all it needs.
using System.Windows.Controls;

namespace VIBlend.WPF.Controls
{
    public class MaskEditor : TextBox
    {
    }
}
