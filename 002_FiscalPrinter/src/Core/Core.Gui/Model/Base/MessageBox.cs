/*
 * Wraps the WPF MessageBox with a fixed caption and overloads for information, error and yes/no
 * prompts. Every overload ends in the private Show, which uses the given owner or else the
 * application's main window, but only when that window is visible. Without such a window the box
 * is shown unowned. Join appends details and exception messages after a blank line. The
 * MessageBoxAction overload turns a three-button prompt into: continue, run the action and
 * continue, or stop.
 */
using System;
using System.Windows;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Komunikaty dla użytkownika (okno komunikatu systemu).
    /// </summary>
    public static class MessageBox
    {
        private const string Caption = "Ellenia";

        public static void ShowMessage(string message, bool isError)
        {
            ShowMessage(message, null, isError, null);
        }

        /// <summary>
        /// Pokazuje komunikat ze szczegółami (dopisanymi pod treścią).
        /// </summary>
        public static void ShowMessage(string message, string details, bool isError, Window owner)
        {
            Show(owner, Join(message, details), MessageBoxButton.OK, isError ? MessageBoxImage.Error : MessageBoxImage.Information, MessageBoxResult.OK);
        }

        public static void ShowError(string message)
        {
            ShowError(message, null, null);
        }

        public static void ShowError(string message, Exception ex)
        {
            ShowError(message, ex, null);
        }

        public static void ShowError(string message, Exception ex, Window owner)
        {
            // GetBaseException gives the innermost exception, so a wrapped error shows its root
            // message.
            ShowMessage(message, ex != null ? ex.GetBaseException().Message : null, true, owner);
        }

        public static bool ShowQuestion(string message)
        {
            return ShowQuestion(message, false);
        }

        public static bool ShowQuestion(string message, bool isWarning)
        {
            return ShowQuestion(message, isWarning, true);
        }

        /// <summary>
        /// Zadaje pytanie Tak/Nie; <paramref name="isWarning"/> - ikona ostrzeżenia, <paramref name="defaultYes"/> - domyślny przycisk Tak.
        /// </summary>
        public static bool ShowQuestion(string message, bool isWarning, bool defaultYes)
        {
            // defaultYes only picks the preselected button; the result is true only for Yes.
            return Show(null, message, MessageBoxButton.YesNo, isWarning ? MessageBoxImage.Warning : MessageBoxImage.Question,
                defaultYes ? MessageBoxResult.Yes : MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        public static bool ShowQuestion(string message, string details, Window owner)
        {
            return Show(owner, Join(message, details), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Zadaje pytanie z dodatkową akcją: Tak - kontynuuj, Nie - wykonaj akcję i kontynuuj, Anuluj - rezygnuj.
        /// </summary>
        public static bool ShowQuestion(string message, MessageBoxAction action)
        {
            // Without an action, this is a plain Yes/No question.
            if (action == null)
                return ShowQuestion(message);

            // The action's Title is added after a blank line as "Nie - Title", to tell the user
            // what No does.
            var result = Show(null, message + Environment.NewLine + Environment.NewLine + "Nie - " + action.Title,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);

            // The action runs synchronously before the method returns true.
            if (result == MessageBoxResult.No)
                action.Action();

            // Yes and No both mean continue. Only Cancel returns false, and closing a YesNoCancel
            // box also gives Cancel.
            return result != MessageBoxResult.Cancel;
        }

        private static string Join(string message, string details)
        {
            // Example: "Error" and "Timeout" become "Error", a blank line, then "Timeout"; null or
            // empty details leave the message unchanged.
            return string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + Environment.NewLine + details;
        }

        private static MessageBoxResult Show(Window owner, string message, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult defaultResult)
        {
            if (owner == null)
                owner = Application.Current?.MainWindow;

            // A hidden owner is not used, so the box is shown without an owner instead.
            return owner != null && owner.IsVisible
                ? System.Windows.MessageBox.Show(owner, message, Caption, buttons, image, defaultResult)
                : System.Windows.MessageBox.Show(message, Caption, buttons, image, defaultResult);
        }
    }

    /// <summary>
    /// Dodatkowa akcja proponowana w pytaniu.
    /// </summary>
    public class MessageBoxAction
    {
        public string Title { get; set; }

        public string Icon { get; set; }

        public Action Action { get; set; }
    }
}
