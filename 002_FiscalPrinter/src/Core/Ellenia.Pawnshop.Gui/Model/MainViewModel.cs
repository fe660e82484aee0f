/*
 * View model behind MainView. It builds the module list from PawnshopModulesProvider and exposes
 * the window's commands, most of which open a dialog for the current principal's company. Info and
 * the ChangePoint command read PrincipalHelper each time they are evaluated, so changing the point
 * updates the principal first and then raises the Info change and rebuilds the modules.
 */
using System;
using Ellenia.Core.Gui.Model;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Model.Main;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Security;
using Ellenia.Pawnshop.Gui.Services;

namespace Ellenia.Pawnshop.Gui.Model
{
    /// <summary>
    /// Model okna głównego: moduły programu i polecenia okna głównego.
    /// </summary>
    public class MainViewModel : ViewModel
    {
        public MainViewModel(Action logout)
        {
            // The logout delegate goes to the provider too, so the company module can force a
            // fresh login after the current user's account changes.
            Modules = new ModulesViewModel(new PawnshopModulesProvider(logout));
            ChangePwdCommand = new DelegateCommand(() => new ChangePwdViewModel().Show(PrincipalHelper.Identity.Name));
            // The second delegate is the can-execute check: the command is enabled only while the
            // principal has the USER_CHANGE_POINTS role.
            ChangePointCommand = new DelegateCommand(OnChangePoint, () => PrincipalHelper.Principal.IsInRole(CorePermissions.USER_CHANGE_POINTS));
            FiscalPrinterCommand = new DelegateCommand(() => new FiscalPrinterViewModel(PrincipalHelper.Identity.Company.Id).Show());
            BarcodeReaderCommand = new DelegateCommand(() => new BarcodeReaderViewModel(PrincipalHelper.Identity.Company.Id, CoreSettings.CoreIdentifiers.BarCodeCOM).Show());
            TechnicalSettingsCommand = new DelegateCommand(() => new TechnicalSettingsViewModel().Show());
            DatabaseBackupCommand = new DelegateCommand(() => new DatabaseBackupViewModel().Show());
            // The license dialog gets a callback that replaces License.Current, the same global
            // value App fills at startup.
            LicenseCommand = new DelegateCommand(() => new LicenseViewModel(null, x => License.Current = x).Show());
            LogoutCommand = new DelegateCommand(logout);
        }

        public ModulesViewModel Modules { get; private set; }

        public string Info
        {
            // Computed on every read from the current identity. For example, a user named Jan
            // Nowak at a point with symbol P01 gives "Jan Nowak - P01".
            get { return string.Format("{0} - {1}", PrincipalHelper.Identity.FullName, PrincipalHelper.Identity.Company.Symbol); }
        }

        public DelegateCommand ChangePwdCommand { get; private set; }
        public DelegateCommand ChangePointCommand { get; private set; }
        public DelegateCommand FiscalPrinterCommand { get; private set; }
        public DelegateCommand BarcodeReaderCommand { get; private set; }
        public DelegateCommand TechnicalSettingsCommand { get; private set; }
        public DelegateCommand DatabaseBackupCommand { get; private set; }
        public DelegateCommand LicenseCommand { get; private set; }
        public DelegateCommand LogoutCommand { get; private set; }

        private void OnChangePoint()
        {
            var model = new ChangePointViewModel();
            // Nothing changes unless the dialog returns true. Modules are rebuilt because option
            // visibility depends on the permissions that hold at the new point.
            if (model.Show())
            {
                PrincipalHelper.Principal.SetPoint(model.Company);
                OnPropertyChanged(() => Info);
                Modules.SetStandardMode();
            }
        }
    }
}
