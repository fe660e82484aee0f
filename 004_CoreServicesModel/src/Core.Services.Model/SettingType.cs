namespace Ellenia.Core.Services.Model
{
    /// <summary>
    /// Typ ustawienia (kolumna Type); 0 - tekst, 2 - logiczne, 4 - ścieżka pliku.
    /// </summary>
    public enum SettingType
    {
        Number = 1,
        List = 3
    }
}
