/*
 * Base for list modules. It holds the bindable Items, SelectedItem and SelectedIndex, builds Items
 * through BuildItems when the module initializes and on every refresh, and updates command state
 * after a rebuild or a selection change. DoExport writes the current Items as CSV through a
 * callback handed to the inherited export routine, which supplies the target file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Ellenia.Core.Gui.Model.Base
{
    /// <summary>
    /// Bazowa klasa modułu z listą elementów typu <typeparamref name="T"/>.
    /// </summary>
    public abstract class ListViewModel<T> : ModuleViewModel
    {
        #region Fields

        private IList<T> _items;
        private T _selectedItem;
        /// <summary>
        /// -1 means no row is selected, as in WPF selectors.
        /// </summary>
        private int _selectedIndex = -1;

        #endregion

        #region Constructors

        protected ListViewModel()
        {
            DefaultCommand = new DelegateCommand(OnDefault);
        }

        #endregion

        #region Properties

        public IList<T> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value, () => Items); }
        }

        public T SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value, () => SelectedItem);
                // Runs on every set, even when SetProperty found the same value and raised
                // nothing.
                OnSelectedItemChanged();
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetProperty(ref _selectedIndex, value, () => SelectedIndex); }
        }

        /// <summary>
        /// Polecenie domyślne (dwuklik / Enter na liście).
        /// </summary>
        public DelegateCommand DefaultCommand { get; private set; }

        #endregion

        #region Methods

        public bool IsSelectedItem()
        {
            return SelectedItem != null;
        }

        public bool ContainsItems()
        {
            return Items != null && Items.Count > 0;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Items are built only after the base initialization has run.
            RefreshItems();
        }

        /// <summary>
        /// Tworzy listę elementów; domyślnie zostawia bieżącą.
        /// </summary>
        protected virtual IList<T> BuildItems()
        {
            return Items;
        }

        protected virtual void RefreshItems()
        {
            // Assigns the field and always raises the Items change. A BuildItems that returns the
            // same instance still makes the view rebind, which SetProperty would skip.
            _items = BuildItems();
            OnPropertyChanged(() => Items);
            RefreshCommandsState();
        }

        protected virtual void OnSelectedItemChanged()
        {
            RefreshCommandsState();
        }

        protected virtual void OnDefault()
        {
        }

        /// <summary>
        /// Eksportuje listę do pliku CSV (średnik jako separator, kolumny = właściwości elementu).
        /// </summary>
        protected void DoExport(string title)
        {
            DoExport(title, ".csv", (file, xslt) =>
            {
                // Columns are the public readable properties of T without index parameters, in
                // reflection order; the first line holds their names.
                PropertyInfo[] properties = typeof(T).GetProperties().Where(x => x.CanRead && x.GetIndexParameters().Length == 0).ToArray();
                // Overwrites the file (append is false) and writes UTF-8.
                using (var sw = new StreamWriter(file, false, Encoding.UTF8))
                {
                    sw.WriteLine(string.Join(";", properties.Select(x => x.Name)));
                    foreach (T item in Items)
                    {
                        // A null property value becomes an empty field. A value holding a
                        // semicolon, quote or line break is quoted with its quotes doubled; for
                        // example a;b"c is written as "a;b""c".
                        sw.WriteLine(string.Join(";", properties.Select(x => Convert.ToString(x.GetValue(item, null)))
                            .Select(x => x.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0 ? "\"" + x.Replace("\"", "\"\"") + "\"" : x)));
                    }
                }
            });
        }

        #endregion
    }
}
