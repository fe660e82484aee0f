/*
 * Contract for reading, listing, updating and deleting companies. The write methods take the
 * acting company id and user symbol together with the target.
 */
using Ellenia.Core.Services.Model.Config;
using System.Collections.Generic;

namespace Ellenia.Core.Services.Model
{
    public interface ICompanyService : IDataLoaderService
    {
        Company GetCompany();
        Company GetCompany(int id);
        IList<Company> GetCompanies();
        int UpdateCompany(Company item, int idCompany, string userSymbol);
        void DeleteCompany(int id, int idCompany, string userSymbol);
    }
}
