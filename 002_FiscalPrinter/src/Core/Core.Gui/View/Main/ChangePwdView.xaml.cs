using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy ChangePwdView.xaml
    /// </summary>
    public partial class ChangePwdView : Window
    {
        public ChangePwdView()
        {
            InitializeComponent();
        }
    }
}
