/*
 * Turns a customer view into plain report codes prefixed "kli". With the base class these become
 * keys like kli_nazwa or kli_pesel, or DataTable columns for customer lists. Each key below is one
 * code name without its prefix, and each value is copied from the matching CustomerView property.
 */
using System.Collections.Generic;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Gui.Reports
{
    /// <summary>
    /// Kody danych klienta: {kli_nazwa}, {kli_pesel} ...
    /// </summary>
    public class CustomerCodes : Codes<CustomerView>
    {
        /// <summary>
        /// The "kli" prefix also names the DataTable built by GetTableCodes, so template rows
        /// containing "{kli_" are the ones repeated per customer.
        /// </summary>
        public CustomerCodes()
            : base("kli")
        {
        }

        protected override IDictionary<string, object> GetCodes(CustomerView item)
        {
            // Keys must be distinct: the collection initializer calls Add, so a repeated key
            // throws ArgumentException. Null property values are allowed; table rows store them as
            // DBNull, which prints as empty text.
            return new Dictionary<string, object> {
                    { "typ", item.TypeDesc },
                    { "nazwa_opis", item.NameDesc },
                    { "nazwa", item.Name },
                    { "nazwisko_rodowe_matki", item.FamilyName },
                    { "pesel_opis", item.PeselDesc },
                    { "pesel", item.Pesel },
                    { "nip", item.Nip },
                    { "dokument", item.DocType },
                    { "nr_dokumentu", item.DocNumber },
                    { "telefon", item.Phone },
                    { "email", item.Email },
                    { "kontakt", item.Contact },
                    { "adres", item.Address },
                    { "adres2", item.Address2 },
                    { "konto", item.BankAccount },
                    { "pracodawca", item.EmployerName },
                    { "pracodawca_adres", item.EmployerAddress },
                    { "info", item.Info },
                };
        }
    }
}
