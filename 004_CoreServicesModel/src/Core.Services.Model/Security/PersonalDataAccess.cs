/*
 * Hides customer personal data unless the current principal may see that customer's record.
 */
using System.Security.Principal;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Services.Model.Security
{
    public static class PersonalDataAccess
    {
        public static string AuthorizedAccess(this string data, int id)
        {
            return IsAuthorized(id) ? data : "---";
        }

        public static Customer AuthorizedAccess(this Customer customer)
        {
            if (customer is null)
                return null;

            if (IsAuthorized(customer.Id))
                return customer;

            // When the caller is not authorized, the object returned by Copy is anonimized with
            // "---" and returned in place of the given customer.
            var copy = customer.Copy();
            copy.Anonimize("---");
            return copy;
        }

        public static bool IsAuthorized(int id)
        {
            // Id 0 always passes; otherwise the principal stored by PrincipalHelper needs either
            // the blanket access code or the per-record grant for that id, such as "101_42".
            return
                id == 0
                || PrincipalHelper.Principal.IsInRole(CorePermissions.CUSTOMERS_UNAUTORIZED_ACCESS)
                || PrincipalHelper.Principal.IsInRole(string.Format("{0}{1}", CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID, id));
        }
    }
}
