/*
 * Startup and upkeep contract that combines database, update and security operations with data
 * loading.
 */
using System;
using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Services.Model
{
    public interface ICoreMaintenanceService : IDatabaseService, IUpdatesService, ISecurityService, IDataLoaderService
    {
        bool Start(Version version);
		void StartingActions(int idCompany);
		Company GetCompany(int id);
	}
}
