using System.Collections.Generic;

namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Dostarcza moduły okna głównego.
    /// </summary>
    public interface IModulesProvider
    {
        /// <summary>
        /// Moduły trybu awaryjnego (gdy baza danych jest niedostępna).
        /// </summary>
        IList<Module> GetEmergencyModules();

        /// <summary>
        /// Moduły trybu standardowego.
        /// </summary>
        IEnumerable<Module> GetStandardModules();
    }
}
