using System.Windows;

namespace Ellenia.Core.Gui.View
{
    /// <summary>
    /// Logika interakcji dla klasy DatabaseBackupView.xaml
    /// </summary>
    public partial class DatabaseBackupView : Window
    {
        public DatabaseBackupView()
        {
            InitializeComponent();
        }
    }
}
