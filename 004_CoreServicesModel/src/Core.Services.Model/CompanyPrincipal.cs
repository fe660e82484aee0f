/*
 * Extends GenericPrincipal so that, besides its fixed roles, it accepts per-customer access roles
 * granted at runtime, each made of a prefix plus a customer id. SetPoint swaps the company held by
 * the underlying CompanyIdentity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Ellenia.Core.Services.Model.Config;
using Ellenia.Core.Services.Model.Security;

namespace Ellenia.Core.Services.Model
{
    public class CompanyPrincipal : GenericPrincipal
    {
        private List<string> _autorizedPersonalDataAccess; 

        public CompanyPrincipal(CompanyIdentity identity, string[] roles)
            : base(identity, roles)
        {
            _autorizedPersonalDataAccess = new List<string>();
        }

        public void SetPoint(Company company)
        {
            if (Identity is CompanyIdentity identity)
                identity.Company = company;
        }

        public void AuthorizePersonalDataAccess(int id)
        {
            // Each call replaces the earlier grant, so only the last id or id list stays
            // authorized; for id 42 the stored role is "101_42".
            _autorizedPersonalDataAccess.Clear();
            _autorizedPersonalDataAccess.Add(string.Format("{0}{1}", CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID, id));
        }

        public void AuthorizePersonalDataAccess(IList<int> ids)
        {
            _autorizedPersonalDataAccess.Clear();
            _autorizedPersonalDataAccess.AddRange(ids.Select(id => string.Format("{0}{1}", CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID, id)));
        }

        public override bool IsInRole(string role)
        {
            // Runtime grants are checked only for roles starting with the per-record prefix, so
            // ordinary role names fall through to the fixed role list alone.
            return base.IsInRole(role) 
                || (role.StartsWith(CorePermissions.CUSTOMERS_AUTORIZED_ACCESS_ID) && _autorizedPersonalDataAccess.Contains(role));
        }
    }
}
