using System;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Contract for finding, downloading and recording change-log reads of application updates.
    /// </summary>
    public interface IUpdatesService
    {             
		Update CheckUpdates(Version current, License license);
        Update StartupCheckUpdates(Version current, License license);
        
        byte[] GetUpdate(Update update);
        
        void ChangeLogRead(int companyId, string version);
    }
}
