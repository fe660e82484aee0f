using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy PortParametersView.xaml
    /// </summary>
    public partial class PortParametersView : Window
    {
        public PortParametersView()
        {
            InitializeComponent();
        }
    }
}
