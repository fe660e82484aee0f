using Ellenia.Core.Services.Model.Config;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Zdarzenie (operacja) programu powiązane ze schematem operacji. Usługi używają go tylko przy usuwaniu schematu
    /// (DeleteScheme odłącza zdarzenia od usuwanego schematu).
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Pobiera lub ustala id zdarzenia.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Pobiera lub ustala schemat operacji zdarzenia.
        /// </summary>
        public Scheme Schema { get; set; }
    }
}
