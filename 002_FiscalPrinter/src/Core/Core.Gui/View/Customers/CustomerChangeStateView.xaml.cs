using System.Windows;

namespace Ellenia.Core.Gui.View.Customers
{
    /// <summary>
    /// Logika interakcji dla klasy CustomerChangeStateView.xaml
    /// </summary>
    public partial class CustomerChangeStateView : Window
    {
        public CustomerChangeStateView()
        {
            InitializeComponent();
        }
    }
}
