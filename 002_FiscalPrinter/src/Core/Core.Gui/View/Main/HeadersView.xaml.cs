using System.Windows;

namespace Ellenia.Core.Gui.View.Main
{
    /// <summary>
    /// Logika interakcji dla klasy HeadersView.xaml
    /// </summary>
    public partial class HeadersView : Window
    {
        public HeadersView()
        {
            InitializeComponent();
        }
    }
}
