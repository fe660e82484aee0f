using Ellenia.Core.Services.Model;
using Ellenia.Core.Gui.Model.Config;
using System;
using System.Linq;

namespace Ellenia.Core.Gui.Helpers
{
    public class CoreSettingsHelper : ISettingsHelper
    {
        /// <summary>
        /// Pokazuje okno edycji ustawienia.
        /// </summary>
        public bool ShowUpdate(Setting setting)
        {
            return new SettingUpdateViewModel().Show(setting);
        }

        /// <summary>
        /// Przepisuje wartość ustawienia do zarejestrowanych <see cref="CoreSettings"/> (właściwość o nazwie stałej z CoreIdentifiers).
        /// </summary>
        public void Refresh(Setting setting)
        {
            var settings = ServiceLocator.GetService<CoreSettings>();
            var field = typeof(CoreSettings.CoreIdentifiers).GetFields().FirstOrDefault(x => x.IsLiteral && (int)x.GetRawConstantValue() == setting.Id);
            var property = field == null ? null : typeof(CoreSettings).GetProperty(field.Name);
            if (property == null)
                return;

            Type type = property.PropertyType;
            object value = type == typeof(bool) ? setting.BoolValue
                : type == typeof(int) ? setting.IntValue
                : type.IsEnum ? Enum.ToObject(type, setting.IntValue)
                : type == typeof(string) ? setting.Value : null;
            if (value == null)
                return;

            property.SetValue(settings, value, null);
            typeof(CoreSettings).GetProperty(field.Name + "Name")?.SetValue(settings, setting.ToString(), null);
        }
    }
}
