/*
 * Maintenance service for the program. It supplies the static permission tree, which is also
 * handed to the company module for editing user rights, and it exposes that tree as a joined value
 * and as the source of database update scripts through the two overrides. The tree has two groups,
 * customers and configuration, each with its own operations.
 */
using System.Collections.Generic;
using Ellenia.Core.Services;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Pawnshop.Gui.Services
{
    /// <summary>
    /// Usługa serwisowa programu: uprawnienia programu i skrypty aktualizacji bazy danych.
    /// </summary>
    public class PawnshopMaintenanceService : CoreMaintenanceService
    {
        /// <summary>
        /// Drzewo uprawnień programu (moduły i ich operacje).
        /// </summary>
        public static readonly IList<Permission> Permissions = new List<Permission>
        {
            new Permission(CorePermissions.CUSTOMERS, "Klienci", new List<Permission>
            {
                new Permission(CorePermissions.CUSTOMERS_UNAUTORIZED_ACCESS, "Dostęp do danych osobowych bez autoryzacji"),
                new Permission(CorePermissions.CUSTOMERS_MODIFY, "Dodawanie i modyfikacja klientów"),
                new Permission(CorePermissions.CUSTOMERS_DELETE, "Usuwanie klientów"),
                new Permission(CorePermissions.CUSTOMERS_CHANGE_STATE, "Zmiana statusu klientów"),
                new Permission(CorePermissions.CUSTOMERS_PRINT, "Wydruki klientów"),
                new Permission(CorePermissions.CUSTOMERS_EXPORT, "Eksport klientów"),
                new Permission(CorePermissions.CUSTOMERS_IMPORT, "Import klientów")
            }),
            new Permission(CorePermissions.CONFIG, "Konfiguracja", new List<Permission>
            {
                new Permission(CorePermissions.CONFIG_COMPANY_POS_MODIFY, "Punkty obsługi klienta"),
                new Permission(CorePermissions.CONFIG_COMPANY_USERS_MODIFY, "Użytkownicy programu", null, true),
                new Permission(CorePermissions.CONFIG_SETTINGS, "Przeglądanie ustawień programu"),
                new Permission(CorePermissions.CONFIG_SETTINGS_MODIFY, "Modyfikacja ustawień programu")
            })
        };

        /// <summary>
        /// Joins this program's tree through the core helper, so the result covers exactly the
        /// permissions listed above.
        /// </summary>
        public override string JoinPermissions()
        {
            return CorePermissions.JoinPermissions(Permissions);
        }

        /// <summary>
        /// Each call returns a new DatabaseUpdatesProvider instance.
        /// </summary>
        public override IDatabaseUpdatesProvider GetDatabaseUpdatesProvider()
        {
            return new DatabaseUpdatesProvider();
        }
    }
}
