using System.Windows;

namespace Ellenia.Core.Gui.View.FiscalPrinter
{
    /// <summary>
    /// Logika interakcji dla klasy VatRatesView.xaml
    /// </summary>
    public partial class VatRatesView : Window
    {
        public VatRatesView()
        {
            InitializeComponent();
        }
    }
}
