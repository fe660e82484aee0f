/*
 * Drives the database backup dialog: it gives the base dialog its resource texts and view, runs
 * the backup on a background task when the dialog saves, and shows when the newest backup file was
 * created. OnSaving sets OperationStarted and starts a task that calls the maintenance service. A
 * continuation then goes back to the view's dispatcher to clear the flag, report success or the
 * task's exception, and refresh BackupDate. SetLastBackupDate runs at construction and after every
 * backup, so the shown date comes from the files on disk.
 */
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.Model.Main;
using Ellenia.Core.Gui.Properties;
using Ellenia.Core.Gui.View;
using Ellenia.Core.Services.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ellenia.Core.Gui.Model
{
    public class DatabaseBackupViewModel : DatabaseTaskViewModel
    {
        #region Fields

        private string _backupDate;

        #endregion

        #region Constructors

        public DatabaseBackupViewModel()
            : base(
            Resources.DATABASE_BACKUP,
            Resources.DATABASE_BACKUP_HEADER,
            Resources.DATABASE_BACKUP_DESCRIPTION,
            Resources.DATABASE_BACKUP_DESCRIPTION2,
            Resources.DATABASE_BACKUP_ACTION,
            new DatabaseBackupView())
        {
            // A string copy taken at construction; a later change to Folders.BackupsPath does not
            // update this property.
            BackupPath = Folders.BackupsPath;
            BackupPathCommand = new DelegateCommand(OnBackupPath);
            SetLastBackupDate();
        }

        #endregion

        #region Methods
      
      protected override bool OnSaving()
        {
            // Set on the calling thread before the work is queued, and cleared only in the
            // continuation, whether the backup succeeded or failed.
            OperationStarted = true;

            // Created cold: the backup does not run until Start below.
            Task task = new Task(() =>
            {
                var service = ServiceLocator.GetService<ICoreMaintenanceService>();
                // Reads Folders.BackupsPath when the task runs, not the BackupPath property.
                service.BackupData(true, Folders.BackupsPath, Folders.DefaultBackupsPath);
            });

            // TaskScheduler.FromCurrentSynchronizationContext needs OnSaving to be called on a
            // thread that has a synchronization context, such as the UI thread. The body also
            // posts through View.Dispatcher, so the UI updates run on the view's thread.
            task.ContinueWith(t =>
                              View.Dispatcher.BeginInvoke((Action)(() =>
                              {
                                  OperationStarted = false;

                                  // If BackupData threw, Exception is an AggregateException
                                  // holding that error; null means the work completed.
                                  if (task.Exception == null)
                                  {
                                      MessageBox.ShowMessage(Resources.DATABASE_BACKUP_SUCCESS, false);
                                  }
                                  else
                                  {
                                      MessageBox.ShowError(Resources.DATABASE_BACKUP_ERROR, task.Exception);
                                  }

                                  SetLastBackupDate();
                              })),
                              CancellationToken.None,
                              TaskContinuationOptions.None,
                              TaskScheduler.FromCurrentSynchronizationContext());

            // OnSaving returns without waiting; the result arrives only through the continuation.
            task.Start();

            return false;
        }

        public DelegateCommand BackupPathCommand { get; set; }   
        private void OnBackupPath()
        {
            // Passing a folder path to Process.Start opens it in the shell's file browser.
            System.Diagnostics.Process.Start(BackupPath);
        }
        #endregion

        #region Properties

        public bool AutoBackup { get; set; }

        public string BackupPath { get; set; }

        public string BackupDate
        {
            get { return _backupDate; }
            set { SetProperty(ref _backupDate, value, () => BackupDate); }
        }

        #endregion

        #region Private Members
        private void SetLastBackupDate()
        {
            var files = Directory.GetFiles(Folders.BackupsPath);

            if (files.Length > 0)
            {
                // Takes the latest creation time among top-level files only, because GetFiles does
                // not search subfolders. For example, files created at 10:00 and 12:30 give 12:30,
                // formatted in the current culture.
                BackupDate = files.Select(x => new FileInfo(x).CreationTime).Max().ToString();
            }
            else
            {
                // An empty folder clears the date rather than leaving the old one.
                BackupDate = "";
            }
        }
        #endregion
    }
}
