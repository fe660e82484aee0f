using System.Windows.Controls;

namespace Ellenia.Core.Gui.Extensions
{
    public static class TextBoxExtensions
    {
        /// <summary>
        /// Ustawia kursor na końcu tekstu.
        /// </summary>
        public static void SetCaretToEnd(this TextBox textBox)
        {
            textBox.CaretIndex = textBox.Text.Length;
        }
    }
}
