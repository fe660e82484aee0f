namespace Ellenia.Core.Gui.FiscalPrinter
{
    /// <summary>
    /// Rodzaj raportu okresowego (wartość jest parametrem rodzaju raportu w rozkazie #o protokołu Thermal).
    /// </summary>
    public enum ReportType
    {
        PeriodicalFiscal = 0,
        /// <summary>
        /// The State names are aliases: they send the same parameter value as the Fiscal ones.
        /// </summary>
        PeriodicalState = PeriodicalFiscal,
        PeriodicalSummary = 1,
        MonthlyFiscal = 2,
        MonthlyState = MonthlyFiscal,
        MonthlySummary = 3
    }
}
