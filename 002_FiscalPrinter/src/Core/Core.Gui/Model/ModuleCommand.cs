using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ellenia.Core.Gui.Model.Base;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Polecenie modułu (przycisk paska poleceń); polecenie bez akcji i bez elementów to separator.
    /// </summary>
    public class ModuleCommand : ViewModel
    {
        private bool _visible = true;

        public ModuleCommand(string name, string icon, DelegateCommand command)
        {
            Name = name;
            Icon = icon;
            Command = command;
            Items = new List<ModuleCommand>();
        }

        public string Name { get; private set; }

        public string Icon { get; private set; }

        public string ToolTip { get; set; }

        public DelegateCommand Command { get; private set; }

        /// <summary>
        /// Pobiera polecenia grupy.
        /// </summary>
        public IList<ModuleCommand> Items { get; private set; }

        /// <summary>
        /// Pobiera lub ustala klawisz skrótu.
        /// </summary>
        public Key Key { get; set; }

        /// <summary>
        /// Pobiera lub ustala warunek widoczności polecenia.
        /// </summary>
        public Func<bool> IsVisible { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set { SetProperty(ref _visible, value, () => Visible); }
        }

        /// <summary>
        /// Odświeża widoczność i dostępność polecenia i jego grupy.
        /// </summary>
        public void RefreshState()
        {
            Visible = IsVisible == null || IsVisible();
            Command?.RaiseCanExecuteCommand();

            foreach (ModuleCommand item in Items)
                item.RefreshState();
        }
    }
}
