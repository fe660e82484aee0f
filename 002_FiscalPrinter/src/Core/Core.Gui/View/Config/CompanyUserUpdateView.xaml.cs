using System.Windows;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy CompanyUserUpdateView.xaml
    /// </summary>
    public partial class CompanyUserUpdateView : Window
    {
        public CompanyUserUpdateView()
        {
            InitializeComponent();
        }
    }
}
