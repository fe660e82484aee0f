using System.Windows;

namespace Ellenia.Core.Gui.View
{
    /// <summary>
    /// Logika interakcji dla klasy SplashScreenView.xaml
    /// </summary>
    public partial class SplashScreenView : Window
    {
        public SplashScreenView()
        {
            InitializeComponent();
        }
    }
}
