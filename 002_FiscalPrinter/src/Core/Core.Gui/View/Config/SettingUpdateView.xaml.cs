using System.Windows;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy SettingUpdateView.xaml
    /// </summary>
    public partial class SettingUpdateView : Window
    {
        public SettingUpdateView()
        {
            InitializeComponent();
        }
    }
}
