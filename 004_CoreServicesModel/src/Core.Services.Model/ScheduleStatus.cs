/*
 * Three schedule states: 0 overdue, 1 now, 2 future.
 */
namespace Ellenia.Core.Services.Model
{
    public enum ScheduleStatus
    {
        OverDue = 0,
        Now = 1,
        Future = 2
    }
}
