/*
 * Company module made of a users tab and a points tab, each given a reference to this model. Its
 * command list joins both tabs' commands. Company is loaded from ICompanyService in the
 * constructor and each time Refresh is called. Changing SelectedTab refreshes command state, and
 * IsActive tells a tab whether it is the one shown. CurrUserModified lets a tab raise
 * CurrentUserModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// Moduł firmy z zakładkami: użytkownicy (0) i punkty obsługi klienta (1)
    /// </summary>
    public class CompanyViewModel : ModuleViewModel
    {
        private readonly ICompanyService _companyService;

        private int _selectedTab;
        private Company _company;

        /// <param name="allPermissions">drzewo uprawnień programu</param>
        public CompanyViewModel(IList<Permission> allPermissions)
        {
            _companyService = ServiceLocator.GetService<ICompanyService>();
            AllPermissions = allPermissions;
            // The tabs are built before Refresh, so Company is still null while their constructors
            // run.
            Users = new CompanyUsersViewModel(this);
            Points = new CompanyPointsViewModel(this);
            Refresh();
        }

        /// <summary>
        /// Zgłaszane po zmianie danych zalogowanego użytkownika (wymagane ponowne logowanie)
        /// </summary>
        public event EventHandler CurrentUserModified;

        public IList<Permission> AllPermissions { get; private set; }

        public CompanyUsersViewModel Users { get; private set; }

        public CompanyPointsViewModel Points { get; private set; }

        /// <summary>
        /// Dane firmy (główny punkt obsługi klienta)
        /// </summary>
        public Company Company
        {
            get { return _company; }
            set { SetProperty(ref _company, value, () => Company); }
        }

        /// <summary>
        /// Wybrana zakładka: 0 - użytkownicy, 1 - punkty obsługi klienta
        /// </summary>
        public int SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                SetProperty(ref _selectedTab, value, () => SelectedTab);
                // Runs on every set, so commands are checked again after each tab switch.
                RefreshCommandsState();
            }
        }

        public bool IsActive(int tabIndex)
        {
            return SelectedTab == tabIndex;
        }

        public void Refresh()
        {
            Company = _companyService.GetCompany();
        }

        public void CurrUserModified()
        {
            CurrentUserModified?.Invoke(this, EventArgs.Empty);
        }

        protected override IList<ModuleCommand> BuildCommands(IModuleCommandBuilder mcBuilder)
        {
            // Users' commands come first, then Points'; both lists are read once, when the
            // commands are built.
            return Users.Commands.Concat(Points.Commands).ToList();
        }
    }
}
