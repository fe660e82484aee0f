using System.Windows;

namespace Ellenia.Core.Gui.View
{
    /// <summary>
    /// Logika interakcji dla klasy TechnicalSettingsView.xaml
    /// </summary>
    public partial class TechnicalSettingsView : Window
    {
        public TechnicalSettingsView()
        {
            InitializeComponent();
        }
    }
}
