using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Microsoft.Win32;
using MessageBox = Ellenia.Core.Gui.Model.Base.MessageBox;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Bazowa klasa modułu (opcji) okna głównego z listą poleceń.
    /// </summary>
    public abstract class ModuleViewModel : ViewModel
    {
        private IList<ModuleCommand> _commands;
        private bool _initialized;

        /// <summary>
        /// Pobiera polecenia modułu (pasek poleceń okna głównego).
        /// </summary>
        public IList<ModuleCommand> Commands
        {
            get { return _commands; }
            protected set { SetProperty(ref _commands, value, () => Commands); }
        }

        /// <summary>
        /// Inicjuje moduł: buduje polecenia i dane.
        /// </summary>
        public void Initialize()
        {
            _initialized = true;
            OnInitialize();
        }

        /// <summary>
        /// Wywoływane przy wyborze modułu: przy pierwszym wyborze inicjuje moduł.
        /// </summary>
        public void Activate()
        {
            if (!_initialized)
                Initialize();
            else
                RefreshCommandsState();
        }

        protected virtual void OnInitialize()
        {
            Commands = BuildCommands(new ModuleCommandBuilder());
            RefreshCommandsState();
        }

        protected virtual IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            return mcBuilder.ToList();
        }

        /// <summary>
        /// Odświeża widoczność i dostępność poleceń.
        /// </summary>
        public virtual void RefreshCommandsState()
        {
            if (Commands == null)
                return;

            foreach (ModuleCommand command in Commands)
                command.RefreshState();
        }

        /// <summary>
        /// Eksportuje dane do pliku wskazanego przez użytkownika; <paramref name="export"/> zapisuje plik (ścieżka, plik xslt).
        /// </summary>
        protected void DoExport(string title, string extension, Action<string, string> export, bool showMessage = false)
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    InitialDirectory = Folders.ExportsPath,
                    FileName = title,
                    DefaultExt = extension,
                    Filter = string.Format("Pliki eksportu (*{0})|*{0}", extension)
                };

                if (dialog.ShowDialog() != true)
                    return;

                using (new OverrideCursor(Cursors.Wait))
                {
                    export(dialog.FileName, null);
                }

                if (showMessage)
                    MessageBox.ShowMessage(string.Format("Dane zostały wyeksportowane do pliku {0}", dialog.FileName), false);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd podczas eksportu danych", ex);
            }
        }
    }
}
