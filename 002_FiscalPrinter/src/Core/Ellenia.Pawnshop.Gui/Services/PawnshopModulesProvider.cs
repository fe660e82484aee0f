/*
 * Supplies the module list shown in the main window. There is a customers module, a company module
 * for users and points, and a settings module, each with one option gated by a permission. The
 * company module's CurrentUserModified event calls the logout delegate given by the main view
 * model. The emergency list is empty.
 */
using System;
using System.Collections.Generic;
using Ellenia.Core.Gui.Helpers;
using Ellenia.Core.Gui.Model;
using Ellenia.Core.Gui.Model.Config;
using Ellenia.Core.Services.Model;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Pawnshop.Gui.Services
{
    /// <summary>
    /// Moduły programu: klienci, firma (użytkownicy i punkty) oraz ustawienia.
    /// </summary>
    public class PawnshopModulesProvider : IModulesProvider
    {
        private readonly Action _logout;

        /// <param name="logout">Wylogowanie programu: po zmianie konta zalogowanego użytkownika wymagane jest ponowne logowanie.</param>
        public PawnshopModulesProvider(Action logout)
        {
            _logout = logout;
        }

        /// <summary>
        /// An empty list, so this program has no emergency modules.
        /// </summary>
        public IList<Module> GetEmergencyModules()
        {
            return new List<Module>();
        }

        /// <summary>
        /// An iterator, so the view models are created lazily and anew on each enumeration. Each
        /// enumeration also subscribes a new CompanyViewModel to the logout delegate.
        /// </summary>
        public IEnumerable<Module> GetStandardModules()
        {
            yield return new Module("Klienci", "Kartoteka klientów", null, new List<Option>
            {
                new Option("Klienci", "Kartoteka klientów", CorePermissions.CUSTOMERS, new CustomersViewModel(false, ServiceLocator.GetService<CoreSettings>))
            });
            var company = new CompanyViewModel(PawnshopMaintenanceService.Permissions);
            // After the logged-in user's own account is modified, the session is ended so that the
            // next login picks up the changes.
            company.CurrentUserModified += (s, a) => _logout();
            yield return new Module("Firma", "Użytkownicy i punkty obsługi klienta", null, new List<Option>
            {
                new Option("Firma", "Użytkownicy i punkty obsługi klienta", CorePermissions.CONFIG, company)
            });
            yield return new Module("Ustawienia", "Ustawienia programu", null, new List<Option>
            {
                new Option("Ustawienia", "Ustawienia programu", CorePermissions.CONFIG_SETTINGS, new SettingsViewModel(new CoreSettingsHelper()))
            });
        }
    }
}
