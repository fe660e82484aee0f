/*
 * Contract for schedules: read, save with a Number, delete, open or close, and count per company.
 */
namespace Ellenia.Core.Services.Model
{
	public interface ICoreScheduleService : IDataLoaderService
    {   
        Schedule GetSchedule(int id);
        int UpdateSchedule(Schedule item, Number number);
        void DeleteSchedule(int id);
        void SetState(int id, bool closed);
        int GetCurrentScheduleCount(int companyId);
	}
}
