/*
 * Wraps a SecurityContext and a Company as a GenericIdentity whose name is the context's Symbol,
 * or an empty string when the context is null.
 */
using System.Security.Principal;
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Services.Model
{
    public class CompanyIdentity : GenericIdentity
    {
        public CompanyIdentity(SecurityContext security, Company company)
            : base(security?.Symbol ?? string.Empty)
        {
            FullName = security?.Name;
            // An empty display name falls back to Symbol, so FullName is null only when both the
            // Name and the Symbol are missing.
            if (string.IsNullOrEmpty(FullName))
                FullName = security?.Symbol;

            Id = security?.Id ?? 0;
            IsInternal = security?.IsInternal ?? false;
            Company = company;
        }

        public Company Company { get; internal set; }

        public int Id { get; set; }

        public string FullName { get; private set; }

        public bool IsInternal { get; private set; }
    }
}
