/*
 * Code-behind for the company point dialog window, which is owned by the application's main
 * window. Text boxes wired to the focus handler move the caret to the end of their text.
 */
using System.Windows;
using System.Windows.Controls;
using Ellenia.Core.Gui.Extensions;

namespace Ellenia.Core.Gui.View.Config
{
    /// <summary>
    /// Logika interakcji dla klasy CompanyPointUpdateView.xaml
    /// </summary>
    public partial class CompanyPointUpdateView : Window
    {
        #region Constructors

        public CompanyPointUpdateView()
        {
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }
        #endregion

        /// <summary>
        /// Senders other than a TextBox are ignored.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            textBox.SetCaretToEnd();
        }
    }
}
