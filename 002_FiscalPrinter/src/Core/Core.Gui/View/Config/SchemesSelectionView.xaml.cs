using System.Windows;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy SchemesSelectionView.xaml
    /// </summary>
    public partial class SchemesSelectionView : Window
    {
        public SchemesSelectionView()
        {
            InitializeComponent();
        }
    }
}
