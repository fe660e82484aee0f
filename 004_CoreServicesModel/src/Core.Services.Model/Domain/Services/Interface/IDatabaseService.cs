/*
 * Contract for database upkeep: backup, restore, archive, drop, connection repair, index rebuild
 * and version checks.
 */
namespace Ellenia.Core.Services.Model
{ 
	public interface IDatabaseService
    {
		void BackupData(bool force, string path, string defaultPath);
		
        void RestoreDatabase(string backupFile, string archiveFile, string path);
			
		void DropDatabase();
		
		void RepairDatabaseConnection();
		
        string GetDatabaseVersion();
		
        System.DateTime CheckDatabase(System.Version version, bool isDemo);
		
        void RebuildIndexes();
		
        void ArchiveDatabase(string path, string defaultPath);
    }
}
