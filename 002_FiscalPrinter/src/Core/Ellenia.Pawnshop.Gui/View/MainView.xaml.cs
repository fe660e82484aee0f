/*
 * Code-behind of the main window; it only loads its XAML.
 */
using System.Windows;

namespace Ellenia.Pawnshop.Gui.View
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
