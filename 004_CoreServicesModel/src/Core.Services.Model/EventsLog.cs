/*
 * Holds one serializable log entry for an event in the cash, store, loan or configuration areas.
 * Numeric constants define the event type codes, and the Types property maps each code to a Polish
 * label. The constructors stamp the current local time and the machine name on every new entry;
 * the four-argument one then fills in company, type, user symbol and description. TypeDesc turns
 * the stored Type code into its label through Types.
 */
using System;
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Reprezentuje zdarzenie w np. systemie kasowym/magazynowym.
    /// </summary>
    [Serializable]
    public class EventsLog
    {
        #region Events Types

        /// <summary>
        /// Codes are grouped in numeric bands by area: 1–16 loans and purchases, 21–26 cash, 41–47
        /// store and 60–66 configuration. Each value must stay unique, because Types uses them as
        /// keys in a collection initializer, which calls Add and throws on a duplicate key.
        /// </summary>
        public const int LOAN_INSERT = 1;
        public const int LOAN_DELETE = 2;
        public const int LOAN_PAYMENT_INSERT = 3;
        public const int LOAN_PAYMENT_DELETE = 4;
        public const int LOAN_PROLONGATE_INSERT = 5;
        public const int LOAN_PROLONGATE_DELETE = 6;
        public const int LOAN_ALENATION_INSERT = 7;
        public const int LOAN_ALIENATION_DELETE = 8;
        public const int LOAN_CONTACT_INSERT = 9;
        public const int LOAN_CONTACT_DELETE = 10;
        public const int LOAN_CHARGE_INSERT = 11;
        public const int LOAN_CHARGE_DELETE = 12;
        public const int LOAN_ANNOTATIONS_UPDATE = 13;
        public const int PURCHASE_INSERT = 14;
        public const int PURCHASE_DELETE = 15;
        public const int PURCHASE_THINGS_TO_SALE = 16;
        public const int CASH_SUPPLEMENT_INSERT = 21;
        public const int CASH_SUPPLEMENT_DELETE = 22;
        public const int CASH_BALANCE_INSERT = 23;
        public const int CASH_BALANCE_DELETE = 24;
        public const int CASH_EXPENSE_INSERT = 25;
        public const int CASH_EXPENSE_DELETE = 26;
        public const int STORE_INTERNAL_INSERT = 41;
        public const int STORE_INTERNAL_DELETE = 42;
        public const int STORE_INVOICE_INSERT = 43;
        public const int STORE_INVOICE_DELETE = 44;
        public const int STORE_RECEIPT_INSERT = 45;
        public const int STORE_RECEIPT_DELETE = 46;
        public const int STORE_THING_UPDATE = 47;
        public const int CONFIG_USERS_LOGIN = 60;
        public const int CONFIG_USERS_UPDATE = 61;
        public const int CONFIG_USERS_DELETE = 62;
        public const int CONFIG_COMPANY_UPDATE = 63;
        public const int CONFIG_SETTINGS_UPDATE = 64;
        public const int CONFIG_SCHEMES_UPDATE = 65;
        public const int CONFIG_SCHEMES_DELETE = 66;

        /// <summary>
        /// Exposes only the login code as an enum member, with the same value 60 as
        /// CONFIG_USERS_LOGIN, so it can be compared with Type after a cast.
        /// </summary>
        public enum Enum
        {
            Login = CONFIG_USERS_LOGIN
        }

        /// <summary>
        /// Every code constant above appears here with a label; a new constant needs a matching
        /// entry, or TypeDesc returns null for it.
        /// </summary>
        public static IDictionary<int, string> Types
        {
            get
            {
                // A new dictionary is built on every read, so a caller can modify the returned map
                // without affecting others, but every TypeDesc call pays for building it again.
                // Key 0 maps to an empty string, so an entry whose Type was never set (default 0)
                // shows "" instead of null.
                return new Dictionary<int, string>
                    {
                        { 0, "" },
                        { LOAN_INSERT, "Umowy - dodawanie" },
                        { LOAN_DELETE, "Umowy - usuwanie" },
                        { LOAN_PAYMENT_INSERT, "Umowy - dodawanie spłat" },
                        { LOAN_PAYMENT_DELETE, "Umowy - usuwanie spłat" },
                        { LOAN_PROLONGATE_INSERT, "Umowy - prolongowanie umów" },
                        { LOAN_PROLONGATE_DELETE, "Umowy - usuwanie prolongat" },
                        { LOAN_ALENATION_INSERT, "Umowy - przewłaszczanie" },
                        { LOAN_ALIENATION_DELETE, "Umowy - usuwanie przewłaszczeń" },
                        { LOAN_CONTACT_INSERT, "Umowy - dodawanie kontaktów" },
                        { LOAN_CONTACT_DELETE, "Umowy - usuwanie kontaktów" },
                        { LOAN_CHARGE_INSERT, "Umowy - dodawanie opłat innych" },
                        { LOAN_CHARGE_DELETE, "Umowy - usuwanie opłat innych" },
                        { LOAN_ANNOTATIONS_UPDATE, "Umowy - edycja dodatkowych uwag" },
                        { PURCHASE_INSERT, "Umowy - dodawanie skupów" },
                        { PURCHASE_DELETE, "Umowy - usuwanie skupów" },
                        { PURCHASE_THINGS_TO_SALE, "Umowy - wystawienie towaru na magazyn" },
                        { CASH_SUPPLEMENT_INSERT, "Kasa - przychody gotówki" },
                        { CASH_SUPPLEMENT_DELETE, "Kasa - usuwanie przychodów gotówki" },
                        { CASH_BALANCE_INSERT, "Kasa - aktualizacja salda" },
                        { CASH_BALANCE_DELETE, "Kasa - usuwanie aktualizacji salda" },
                        { CASH_EXPENSE_INSERT, "Kasa - rozchody gotówki" },
                        { CASH_EXPENSE_DELETE, "Kasa - usuwanie rozchodów gotówki" },
                        { STORE_INTERNAL_INSERT, "Magazyn - przyjęcia towarów" },
                        { STORE_INTERNAL_DELETE, "Magazyn - usuwanie przyjęć towarów" },
                        { STORE_INVOICE_INSERT, "Magazyn - sprzedaż towarów" },
                        { STORE_INVOICE_DELETE, "Magazyn - usuwanie sprzedaży towarów" },
                        { STORE_RECEIPT_INSERT, "Magazyn - wydania towarów" },
                        { STORE_RECEIPT_DELETE, "Magazyn - usuwanie wydań towarów" },
                        { STORE_THING_UPDATE, "Magazyn - modyfikacja danych towarów" },
                        { CONFIG_USERS_LOGIN, "Konfiguracja - logowanie użytkownika" },
                        { CONFIG_USERS_UPDATE, "Konfiguracja - edycja użytkowników" },
                        { CONFIG_USERS_DELETE, "Konfiguracja - usuwanie użytkowników" },
                        { CONFIG_COMPANY_UPDATE, "Konfiguracja - edycja danych firmy" },
                        { CONFIG_SETTINGS_UPDATE, "Konfiguracja - edycja ustawień" },
                        { CONFIG_SCHEMES_UPDATE, "Konfiguracja - edycja schematów" },
                        { CONFIG_SCHEMES_DELETE, "Konfiguracja - usuwanie schematów" }
                    };
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Date takes local time, not UTC, at the moment the object is created. Both Date and
        /// MachineName can be overwritten through their setters, for example when a stored entry is
        /// loaded.
        /// </summary>
        public EventsLog()
        {            
            Date = System.DateTime.Now;
            MachineName = System.Environment.MachineName;
        }

        /// <summary>
        /// The call to this() runs first, so Date and MachineName are already stamped before the
        /// given values are assigned. Id is not set here and keeps its default of 0.
        /// </summary>
        public EventsLog(int type, int idCompany, string userSymbol, string description)
            : this()
        {
            IdCompany = idCompany;
            Type = type;
            UserSymbol = userSymbol;
            Description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pobiera lub ustala id wpisu.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Pobiera lub ustala id firmy.
        /// </summary>
        public int IdCompany { get; set; }

        /// <summary>
        /// Pobiera lub ustala datę i godzinę wpisu
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Pobiera lub ustala identyfikator użytkownika systemu
        /// </summary>
        public string UserSymbol { get; set; }
        /// <summary>
        /// Pobiera lub ustala typ wpisu
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Pobiera lub ustala tekst wpisu
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Pobiera lub ustala nazwę terminala.
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// Pobiera nazwę (słowny opis) typu zdarzenia.
        /// </summary>
        public string TypeDesc
        {
            get
            {
                string desc;
                // TryGetValue leaves desc null when the code is missing from Types. For example,
                // Type 17 or 30 yields null, while Type 0 yields "".
                Types.TryGetValue(Type, out desc);
                return desc;
            }
        }
        #endregion
    }
}
