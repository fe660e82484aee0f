using System.Windows;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy PermissionProfileView.xaml
    /// </summary>
    public partial class PermissionProfileView : Window
    {
        public PermissionProfileView()
        {
            InitializeComponent();
        }
    }
}
