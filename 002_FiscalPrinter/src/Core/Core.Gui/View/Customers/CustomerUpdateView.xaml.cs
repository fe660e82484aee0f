using System.Windows;

namespace Ellenia.Core.Gui.View.Customers
{
    /// <summary>
    /// Logika interakcji dla klasy CustomerUpdateView.xaml
    /// </summary>
    public partial class CustomerUpdateView : Window
    {
        public CustomerUpdateView()
        {
            InitializeComponent();
        }
    }
}
