using System.Windows;

namespace Ellenia.Core.Gui.View.Customers
{
    /// <summary>
    /// Logika interakcji dla klasy EmployersSearchView.xaml
    /// </summary>
    public partial class EmployersSearchView : Window
    {
        public EmployersSearchView()
        {
            InitializeComponent();
        }
    }
}
