namespace Ellenia.Core.Gui.Model.Config
{
    /// <summary>
    /// Okno edycji schematu umowy
    /// </summary>
    public interface ISchemeUpdateViewModel
    {
    }
}
