using System.Windows;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy CompanyUpdateView.xaml
    /// </summary>
    public partial class CompanyUpdateView : Window
    {
        public CompanyUpdateView()
        {
            InitializeComponent();
        }
    }
}
