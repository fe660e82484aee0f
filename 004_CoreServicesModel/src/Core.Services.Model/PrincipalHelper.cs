using System.Security.Principal;
using System.Threading;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Klasa pomocnicza przy pobieraniu/ustawianiu principal (aktualna zalogowana osoba w programie).
    /// </summary>
    public static class PrincipalHelper
    {
        public static CompanyPrincipal Principal { get; private set; }

        public static void SetPrincipal(CompanyPrincipal principal)
        {
            Principal = principal;
            Thread.CurrentPrincipal = principal;
        }

        public static CompanyIdentity Identity => (Principal ?? Thread.CurrentPrincipal).Identity as CompanyIdentity;
    }
}
