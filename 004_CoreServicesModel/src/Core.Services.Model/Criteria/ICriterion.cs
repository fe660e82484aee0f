namespace Ellenia.Core.Services.Model.Criteria
{
    /// <summary>
    /// Kryterium filtrowania danych, tłumaczone przez usługi na zapytanie do bazy.
    /// </summary>
    public interface ICriterion
    {
    }
}
