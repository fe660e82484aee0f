using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy ChangePointView.xaml
    /// </summary>
    public partial class ChangePointView : Window
    {
        public ChangePointView()
        {
            InitializeComponent();
        }
    }
}
