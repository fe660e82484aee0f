using System.Windows;

namespace Ellenia.Core.Gui.View.Customers
{
    /// <summary>
    /// Logika interakcji dla klasy AuthorizePersonalDataView.xaml
    /// </summary>
    public partial class AuthorizePersonalDataView : Window
    {
        public AuthorizePersonalDataView()
        {
            InitializeComponent();
        }
    }
}
