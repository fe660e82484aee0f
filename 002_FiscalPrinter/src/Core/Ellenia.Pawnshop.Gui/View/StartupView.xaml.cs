/*
 * Code-behind of the login window; it only loads its XAML.
 */
using System.Windows;

namespace Ellenia.Pawnshop.Gui.View
{
    public partial class StartupView : Window
    {
        public StartupView()
        {
            InitializeComponent();
        }
    }
}
