/*
 * Carries the authenticated user's data; Permissions starts as an empty array rather than null,
 * and CompanyIdentity reads Symbol, Name, Id and IsInternal from it.
 */
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Services.Model
{
    [System.Serializable]
    public class SecurityContext
    {       
        public SecurityContext()
        {
            Permissions = new string[0];
        }

        public bool IsAuthenticated { get; set; }

        public bool IsInternal { get; set; }
        
        public int Id { get; set; }

        public string Symbol { get; set; }

        public string Name { get; set; }
        
        public string[] Permissions { get; set; }

        public int? CompanyId { get; set; }      
    }
}
