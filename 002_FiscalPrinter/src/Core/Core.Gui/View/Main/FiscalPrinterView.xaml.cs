using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy FiscalPrinterView.xaml
    /// </summary>
    public partial class FiscalPrinterView : Window
    {
        public FiscalPrinterView()
        {
            InitializeComponent();
        }
    }
}
