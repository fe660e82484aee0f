/*
 * Contract for reading, saving, deleting, activating and defaulting schemes, where every change is
 * scoped by company id and most also take a user symbol.
 */
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Services.Model
{
    public interface ISchemeService : IDataLoaderService
    {
        Scheme GetScheme(int schemeId);
        int UpdateScheme(Scheme Item, bool duplicate, int companyId, string userSymbol);
        void DeleteScheme(int id, int companyId, string userSymbol);
        void SetAsDefaultScheme(int schemeId, int companyId);
        void SetSchemeActivation(int schemeId, bool isActive, int companyId, string userSymbol);
    }
}
