/*
 * The explicit values select the numbering period that Scheme.NumberInfo turns into a format hint.
 */
namespace Ellenia.Core.Services.Model
{
    public enum NumberingType
    {
        Yearly = 0,
        Monthly = 1,
        Daily = 2
    }
}
