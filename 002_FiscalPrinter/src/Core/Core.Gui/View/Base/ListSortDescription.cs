namespace Ellenia.Core.Gui.View.Base
{
    /// <summary>
    /// Opis sortowania listy: nazwa właściwości i kierunek (parametr polecenia sortowania).
    /// </summary>
    public class ListSortDescription
    {
        /// <summary>
        /// Pobiera lub ustala nazwę właściwości, według której lista jest sortowana.
        /// </summary>
        public string Property { get; set; }

        /// <summary>
        /// Pobiera lub ustala kierunek sortowania: <c>true</c> - rosnąco.
        /// </summary>
        public bool Asc { get; set; }
    }
}
