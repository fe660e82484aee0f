/*
 * Maps a Company to report codes with the "firma" prefix, e.g. firma_nazwa or firma_nip. It is
 * used for company data filled into templates alongside other code sets.
 */
using System.Collections.Generic;
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Gui.Reports
{
    /// <summary>
    /// Kody danych firmy (punktu): {firma_nazwa}, {firma_adres} ...
    /// </summary>
    public class GlobalCodes : Codes<Company>
    {
        /// <summary>
        /// Keys come out as "firma_" plus the names below, and a table of companies would be a
        /// DataTable named "firma".
        /// </summary>
        public GlobalCodes()
            : base("firma")
        {
        }

        protected override IDictionary<string, object> GetCodes(Company item)
        {
            // Both address entries use ?. so a company without an address yields a null value,
            // which prints as empty text instead of throwing.
            return new Dictionary<string, object> {
                    { "nazwa", item.Name },
                    { "symbol", item.Symbol },
                    { "wlasciciel", item.Owner },
                    { "adres", item.Address?.AddressWithPostCode },
                    { "adres_wlasciciela", item.OwnerAddress?.AddressWithPostCode },
                    { "telefon", item.Phone },
                    { "email", item.Email },
                    { "nip", item.Nip },
                    { "regon", item.Regon },
                    { "bank", item.BankName },
                    { "konto", item.BankAccount },
                    { "godziny", item.Hours },
                    { "opis1", item.Description1 },
                    { "opis2", item.Description2 },
                };
        }
    }
}
