using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Helpers
{
    /// <summary>
    /// Edycja ustawienia i odświeżenie ustawień programu po jego zmianie.
    /// </summary>
    public interface ISettingsHelper
    {
        bool ShowUpdate(Setting setting);

        /// <summary>
        /// Pushes a changed setting into the program's live settings.
        /// </summary>
        void Refresh(Setting setting);
    }
}
