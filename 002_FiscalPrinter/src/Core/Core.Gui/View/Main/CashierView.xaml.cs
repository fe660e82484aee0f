using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy CashierView.xaml
    /// </summary>
    public partial class CashierView : Window
    {
        public CashierView()
        {
            InitializeComponent();
        }
    }
}
