/*
 * Gathers the company, user, scheme and settings contracts and data loading into one configuration
 * service, and adds ConfigurationRequired.
 */
namespace Ellenia.Core.Services.Model
{

    public interface ICoreConfigurationService :  ICompanyService
                                                , IDataLoaderService
                                                , IUserService 
                                                , ISchemeService
                                                , ISettingsService
    {
        bool ConfigurationRequired();
    }
}
