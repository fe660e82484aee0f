using System.Collections.Generic;

namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Contract for settings per company. GetSetting uses company 0 when idCompany is omitted.
    /// </summary>
    public interface ISettingsService
    {
        Setting GetSetting(int id, int idCompany = 0);
        void UpdateSetting(Setting setting, int idCompany, string userSymbol);
        IList<Setting> GetSettingList(int idCompany);
        void ImportData(IList<Setting> data, int idCompany, string userSymbol);
    }
}
