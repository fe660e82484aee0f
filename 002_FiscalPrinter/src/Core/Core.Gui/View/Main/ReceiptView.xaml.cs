using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy ReceiptView.xaml
    /// </summary>
    public partial class ReceiptView : Window
    {
        public ReceiptView()
        {
            InitializeComponent();
        }
    }
}
