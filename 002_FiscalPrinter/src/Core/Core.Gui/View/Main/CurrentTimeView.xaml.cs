using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy CurrentTimeView.xaml
    /// </summary>
    public partial class CurrentTimeView : Window
    {
        public CurrentTimeView()
        {
            InitializeComponent();
        }
    }
}
