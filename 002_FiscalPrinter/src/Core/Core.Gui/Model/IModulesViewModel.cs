namespace Ellenia.Core.Gui.Model
{
    /// <summary>
    /// Model modułów okna głównego.
    /// </summary>
    public interface IModulesViewModel
    {
    }
}
