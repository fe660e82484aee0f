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
        /// Przepisuje wartość ustawienia do zarejestrowanych <see cref="CoreSettings"/>.
        /// </summary>
        public void Refresh(Setting setting)
        {
            Apply(ServiceLocator.GetService<CoreSettings>(), setting);
        }

        /// <summary>
        /// Przepisuje wartość ustawienia do właściwości <see cref="CoreSettings"/> o nazwie stałej z CoreIdentifiers,
        /// a nazwę wybranego elementu listy do właściwości z przyrostkiem "Name" (port COM).
        /// </summary>
        public static void Apply(CoreSettings settings, Setting setting)
        {
            // Looks for an int constant in CoreIdentifiers equal to setting.Id. Every literal
            // there must be an int, or the cast throws. The constant's name must match a
            // CoreSettings property, otherwise nothing is applied.
            var field = typeof(CoreSettings.CoreIdentifiers).GetFields().FirstOrDefault(x => x.IsLiteral && (int)x.GetRawConstantValue() == setting.Id);
            var property = field == null ? null : typeof(CoreSettings).GetProperty(field.Name);
            if (property == null)
                return;

            Type type = property.PropertyType;
            // Only bool, int, enum and string properties are filled, and enums are built from
            // IntValue. A property of any other type is left unchanged.
            object value = type == typeof(bool) ? setting.BoolValue
                : type == typeof(int) ? setting.IntValue
                : type.IsEnum ? Enum.ToObject(type, setting.IntValue)
                : type == typeof(string) ? setting.Value : null;
            if (value == null)
                return;

            property.SetValue(settings, value, null);
            // An optional companion property with the "Name" suffix receives setting.ToString(),
            // the text of the chosen item.
            typeof(CoreSettings).GetProperty(field.Name + "Name")?.SetValue(settings, setting.ToString(), null);
        }
    }
}
