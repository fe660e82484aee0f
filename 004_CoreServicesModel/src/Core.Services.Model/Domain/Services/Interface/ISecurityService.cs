/*
 * Provides the admin user and authentication for a chosen company.
 */
namespace Ellenia.Core.Services.Model
{
	public interface ISecurityService : IDataLoaderService
	{
		User GetAdmin();
		
	    SecurityContext Authenticate(string login, string password, int IdCompany);
	}
}
