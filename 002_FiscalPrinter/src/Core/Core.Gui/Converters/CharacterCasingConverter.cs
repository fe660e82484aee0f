using System.Text;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Converters
{
    /// <summary>
    /// Zmienia wielkość liter tekstu zgodnie z ustawieniem <see cref="CoreSettings.CharacterCasing"/>.
    /// </summary>
    public static class CharacterCasingConverter
    {
        /// <summary>
        /// FirstUpper - wielka pierwsza litera każdego wyrazu, AllUpper - same wielkie litery, None - bez zmian.
        /// </summary>
        public static string ApplyCharacterCasing(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            switch (ServiceLocator.GetService<CoreSettings>().CharacterCasing)
            {
                case CharacterCasing.AllUpper:
                    return value.ToUpper();
                case CharacterCasing.FirstUpper:
                    var sb = new StringBuilder(value);
                    for (int i = 0; i < sb.Length; i++)
                    {
                        if (i == 0 || !char.IsLetterOrDigit(sb[i - 1]))
                            sb[i] = char.ToUpper(sb[i]);
                    }
                    return sb.ToString();
                default:
                    return value;
            }
        }
    }
}
