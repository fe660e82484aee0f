using System.Windows;

namespace Ellenia.Core.Gui.View
{
    /// <summary>
    /// Logika interakcji dla klasy LicenseView.xaml
    /// </summary>
    public partial class LicenseView : Window
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
