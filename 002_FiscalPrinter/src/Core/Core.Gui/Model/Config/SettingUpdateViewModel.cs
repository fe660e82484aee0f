/*
 * Edits a single Setting in a dialog: Show stores the setting, OnSaving sends it to
 * ISettingsService.UpdateSetting with the current company id and user name, and a file-picker
 * command fills its Value with a chosen path.
 */
using System.IO;
using System.Security.Principal;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Microsoft.Win32;

namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// edycja modelu
    /// </summary>
    public class SettingUpdateViewModel : DialogModel<Setting>
    {
        private ISettingsService _settingsService;

        public SettingUpdateViewModel()
            : base(new View.Config.SettingUpdateView())
        {
            FilePathCommand = new DelegateCommand(OnFilePath);
        }
        
        public bool Show(Setting setting)
        {
            Item = setting;
            return Show();
        }

        protected override void OnInitialize()
        {
            // The service is resolved here rather than in the constructor, so initialization must
            // run before OnSaving uses it.
            _settingsService = ServiceLocator.GetService<ISettingsService>();
            base.OnInitialize();
        }

        protected override bool OnSaving()
        {
            _settingsService.UpdateSetting(Item, PrincipalHelper.Identity.Company.Id, PrincipalHelper.Identity.Name);
            return base.OnSaving();
        }

        public DelegateCommand FilePathCommand { get; set; }

        private void OnFilePath()
        {
            var dlg = new OpenFileDialog();
            // The dialog starts in the folder of the current value only when that value names an
            // existing file.
            if (!string.IsNullOrWhiteSpace(Item.Value) && File.Exists(Item.Value))
            {
                var fi = new FileInfo(Item.Value);
                dlg.InitialDirectory = fi.Directory.FullName;
            }
            // The setting's Parameters text is used as the dialog's default extension.
            dlg.DefaultExt = Item.Parameters;

            bool? ok = dlg.ShowDialog();
            if (ok == true)
            {
                Item.Value = dlg.FileName;
                // Value was changed on the Item itself, so a change of Item is raised for bindings
                // to re-read it.
                OnPropertyChanged(() => Item);
            }
        }
    }
}
