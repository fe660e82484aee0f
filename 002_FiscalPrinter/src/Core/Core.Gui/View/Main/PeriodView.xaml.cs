using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy PeriodView.xaml
    /// </summary>
    public partial class PeriodView : Window
    {
        public PeriodView()
        {
            InitializeComponent();
        }
    }
}
