using System.Collections.Generic;

namespace Ellenia.Core.Services.Model
{
	/// <summary>
	/// Contract for users and permission profiles. GetUsers takes an optional company filter, and
	/// profiles are saved and deleted by name.
	/// </summary>
	public interface IUserService : IDataLoaderService
	{
        User GetUser(string symbol);
        IList<string> GetManagerSymbols();
        IList<string> GetUserSymbols();
        IList<User> GetUsers(int? idCompany = null);
        int UpdateUser(User user, bool setPassword, int IdCompany, string userSymbol);
        void DeleteUser(int id, int IdCompany, string userSymbol);
        IList<PermissionProfile> GetPermissionProfiles();
        void SavePermissionProfile(string name, string permissions);
        void DeletePermissionProfile(string name);
	}
}
