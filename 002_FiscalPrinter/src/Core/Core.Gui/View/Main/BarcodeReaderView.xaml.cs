using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy BarcodeReaderView.xaml
    /// </summary>
    public partial class BarcodeReaderView : Window
    {
        public BarcodeReaderView()
        {
            InitializeComponent();
        }
    }
}
