/*
 * Base model for modal edit dialogs. Show calls OnInitialize, binds the window to the model, sets
 * the main window as owner, runs ShowDialog, then calls OnClosed. SaveCommand is enabled by
 * SaveEnabled. It pushes the focused TextBox's text to its source, then closes the dialog with a
 * true result only when OnValidate(0) and OnSaving both pass. Subclasses record field errors
 * through Validate, and the IDataErrorInfo members expose them to WPF. DialogModel<T> adds a
 * bindable Item for the object being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Model okna dialogowego z przyciskami Zapisz / Anuluj i walidacją pól (IDataErrorInfo).
    /// </summary>
    public class DialogModel : ViewModel, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// One message per property name. A failing Validate overwrites it and a passing one
        /// removes it, so the count shows how many fields are still wrong.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        private bool _saveVisible = true;
        private bool _saveEnabled = true;
        private string _saveText = "Zapisz";
        private string _cancelText = "Anuluj";

        #endregion

        #region Constructors

        public DialogModel(Window view)
        {
            View = view;
            // The predicate reads SaveEnabled, whose setter forces a requery when it changes.
            SaveCommand = new DelegateCommand(OnSave, () => SaveEnabled);
        }

        #endregion

        #region Properties

        public Window View { get; private set; }

        public bool SaveVisible
        {
            get { return _saveVisible; }
            set { SetProperty(ref _saveVisible, value, () => SaveVisible); }
        }

        public bool SaveEnabled
        {
            get { return _saveEnabled; }
            set
            {
                SetProperty(ref _saveEnabled, value, () => SaveEnabled);
                // Requery runs on every set, so a bound Save button updates its enabled state at
                // once.
                SaveCommand.RaiseCanExecuteCommand();
            }
        }

        public string SaveText
        {
            get { return _saveText; }
            set { SetProperty(ref _saveText, value, () => SaveText); }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set { SetProperty(ref _cancelText, value, () => CancelText); }
        }

        public DelegateCommand SaveCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Pokazuje okno jako dialog; zwraca true, gdy dane zapisano.
        /// </summary>
        public bool Show()
        {
            // OnInitialize runs before DataContext is set, so bindings first see the state it
            // prepares.
            OnInitialize();
            View.DataContext = this;

            Window main = Application.Current?.MainWindow;
            // The main window becomes owner only if it exists, is another window and is visible; a
            // window cannot own itself.
            if (main != null && main != View && main.IsVisible)
                View.Owner = main;

            // ShowDialog returns bool?; closing without DialogResult gives false, which counts as
            // not saved.
            bool result = View.ShowDialog() == true;
            OnClosed();
            return result;
        }

        private void OnSave()
        {
            // Enter naciska przycisk Zapisz bez zmiany fokusu: wartość edytowanego pola trafia do modelu przed zapisem
            (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            // OnSaving is skipped when validation fails. Setting DialogResult closes the modal
            // window and makes Show return true.
            if (OnValidate(0) && OnSaving())
                View.DialogResult = true;
        }

        /// <summary>
        /// Sprawdza wartość właściwości; zwraca true, gdy jest poprawna, w przeciwnym razie zapamiętuje błąd pokazywany przy polu.
        /// </summary>
        protected bool Validate<T>(Expression<Func<T>> property, Func<T, bool> isInvalid, string message)
        {
            string name = GetPropertyName(property);
            // Runs the expression to read the current value. GetPropertyName needs a plain member
            // access such as () => Name, or the cast to MemberExpression fails.
            bool invalid = isInvalid(property.Compile()());

            if (invalid)
                _errors[name] = message;
            else
                _errors.Remove(name);

            // Raising the property change makes WPF read the indexer again, which shows or clears
            // the error next to the field.
            OnPropertyChanged(property);
            return !invalid;
        }

        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Sprawdza dane strony okna; zwraca true, gdy nie ma błędów.
        /// </summary>
        protected virtual bool OnValidate(int page)
        {
            // The default ignores the page number and passes only when no error is left from
            // earlier Validate calls.
            return _errors.Count == 0;
        }

        protected virtual bool OnSaving()
        {
            return true;
        }

        protected virtual void OnClosed()
        {
        }

        #endregion

        #region IDataErrorInfo

        public string Error
        {
            // All messages, one per line; an empty string when there are none.
            get { return string.Join(Environment.NewLine, _errors.Values); }
        }

        public string this[string columnName]
        {
            get
            {
                string message;
                // Null tells WPF the field has no error.
                return _errors.TryGetValue(columnName, out message) ? message : null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Model okna dialogowego edytującego obiekt typu <typeparamref name="T"/>.
    /// </summary>
    public class DialogModel<T> : DialogModel
    {
        private T _item;

        public DialogModel(Window view)
            : base(view)
        {
        }

        public T Item
        {
            get { return _item; }
            set { SetProperty(ref _item, value, () => Item); }
        }
    }
}
