using System;

namespace Ellenia.Core.Services.Model
{
    public class BackupInfo
    {
        #region Properties

        /// <summary>
        /// Pobiera lub ustala datę backupu.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Pobiera lub ustala Ścieżkę folderu z backupem.
        /// </summary>
        public string Path { get; set; }

        #endregion
    }
}
