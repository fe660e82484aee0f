/*
 * Lists the current company's settings, lets the user edit one, and exports or imports the whole
 * set as XML. Items are loaded from ISettingsService for PrincipalHelper's company. An edit goes
 * through one of three dialogs, chosen by setting type and id; on success the helper is refreshed
 * and the list reloaded. Export and import both go through SettingsSerializer.
 */
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Model.Config;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Services.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Ellenia.Core.Gui.Model
{
    public class SettingsViewModel : ListViewModel<Setting>
    {
        private ISettingsService _settingsService;
        private ISettingsHelper _settingsHelper;

        public SettingsViewModel(ISettingsHelper settingsHelper)
        {
            _settingsHelper = settingsHelper;
            _settingsService = ServiceLocator.GetService<ISettingsService>();
        }

        protected override IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            // Edit is enabled only while OnCanEditSetting holds and is also bound to the Return
            // key. Export and import are always enabled.
            return mcBuilder.AddNewCommand(new DelegateCommand(OnEditSetting, OnCanEditSetting), Resources.CMD_SETTINGS_EDIT, Resources.CMD_SETTINGS_EDIT_TOOLTIP, "540", "edit.png", Key.Return)
                .AddNewCommand(new DelegateCommand(OnExportXml), Resources.CMD_SETTINGS_EXPORT_XML, Resources.CMD_SETTINGS_EXPORT_XML_TOOLTIP, "540", "export.png")
                .AddNewCommand(new DelegateCommand(OnImportXml), Resources.CMD_SETTINGS_IMPORT_XML, Resources.CMD_SETTINGS_IMPORT_XML_TOOLTIP, "540", "import.png")
                .ToList();
        }

        protected override IList<Setting> BuildItems()
        {
            // Starts empty; RefreshItems loads the real list.
            return new List<Setting>();
        }

        protected override void RefreshItems()
        {
            Items = _settingsService.GetSettingList(PrincipalHelper.Identity.Company.Id);
        }

        public bool OnCanEditSetting()
        {
            return this.SelectedItem != null && this.SelectedItem.CanEdit;
        }

        public void OnEditSetting()
        {
            bool result = false;
            // SelectedItem must be non-null here; the edit command's can-execute check ensures
            // this.
            int id = SelectedItem.Id;

            if (SelectedItem.Type == 4) // file path
            {
                // Among file path settings, only the editor program gets a file picker; the others
                // use the helper's dialog. Every other type uses the generic update dialog.
                if (id == CoreSettings.CoreIdentifiers.EditorProgram)
                {
                    result = ShowPath(SelectedItem.Value);
                }
                else
                {
                    result = _settingsHelper.ShowUpdate(SelectedItem);
                }
            }
            else
            {
                result = new SettingUpdateViewModel().Show(SelectedItem);
            }

            if (result)
            {
                // The helper gets the edited setting before RefreshItems replaces Items; a
                // cancelled dialog changes nothing.
                _settingsHelper.Refresh(SelectedItem);
                RefreshItems();
            }
        }

        private bool ShowPath(string path)
        {
            try
            {
                // Returns true only after the chosen .exe is saved in the selected setting for the
                // current company and user. Cancelling returns false, and so does an exception,
                // which is also shown to the user.
                OpenFileDialog dialog = new OpenFileDialog();

                dialog.InitialDirectory = Folders.TemplatesPath;
                dialog.DefaultExt = ".exe";
                dialog.Filter = "Programy(.exe)|*.exe";

                if (dialog.ShowDialog() == true)
                {
                    SelectedItem.Value = dialog.FileName;
                    _settingsService.UpdateSetting(SelectedItem, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError("Błąd edycji szablonu", ex);
            }

            return false;
        }

        private void OnExportXml()
        {
            DoExport("Ustawienia", ".xml", (file, xslt) =>
            {
                // Exports the stored settings freshly read from the service, not the displayed
                // Items.
                var settings = _settingsService.GetSettingList(PrincipalHelper.Identity.Company.Id);
                new SettingsSerializer().Serialize(settings).Save(file);
            }, true);
        }

        private void OnImportXml()
        {
            try
            {
                var dialog = new OpenFileDialog
                {
                    InitialDirectory = Folders.ExportsPath,
                    DefaultExt = ".xml",
                    Filter = "Pliki importu ustawień (*.xml)|*.xml"
                };

                if (dialog.ShowDialog() == true)
                {
                    // The wait cursor covers reading and importing. It is restored before either
                    // message appears, the empty-file return included.
                    using (new OverrideCursor(Cursors.Wait))
                    {
                        using (var stream = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // ToList reads every definition while the stream is still open.
                            var definitions = new SettingsSerializer().Deserialize(stream).ToList();

                            if (!definitions.Any())
                            {
                                MessageBox.ShowMessage("W podanym pliku nie znaleziono danych ustawień", false);
                                return;
                            }

                            _settingsService.ImportData(definitions, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
                        }
                    }
                    MessageBox.ShowMessage("Dane ustawień zostały zaimportowane", false);
                    // Reloads only after a successful import. A failure in the dialog, file, parse
                    // or import goes to the catch and leaves the list unchanged.
                    RefreshItems();
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(Resources.SETTINGS_IMPORT_XML_ERROR, ex);
            }
        }
    }
}
