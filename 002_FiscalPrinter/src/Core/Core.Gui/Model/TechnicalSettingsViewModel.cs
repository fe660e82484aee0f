/*
 * Backs the technical settings dialog. It shows the program, user data, backup, export and user
 * template folders and the database connection string, with commands to open or move those
 * folders. LoadParameters fills the properties once at construction from Folders, the application
 * base directory and the application configuration file. The commands that move backups, exports
 * and user templates share one sequence: pick a folder, add a backslash, and if the path changed,
 * write it to a named element in the settings file, then update the property and Folders. The open
 * commands act only on folders that exist.
 */
using System;
using System.IO;
using Ellenia.Core.Gui.Model.Base;
using Ellenia.Core.Gui.View;
using Ellenia.Core.Services.Model;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;

namespace Ellenia.Core.Gui.Model
{
    public class TechnicalSettingsViewModel : DialogModel
    {
        #region Fields

        private string _programPath;
        private string _userDataPath;
        private string _templateUserPath;
        private string _backupDataPath;
        private string _exportDataPath;

        private string _connectionString;
        #endregion

        #region Constructors

        public TechnicalSettingsViewModel()
            : base(new TechnicalSettingsView())
        {
            // The save button is hidden; changes are written when each selection is made, not when
            // the dialog closes.
            SaveVisible = false;
            CancelText = "Zamknij";

            ProgramGoCommand = new DelegateCommand(OnProgramGo);
            UserDataGoCommand = new DelegateCommand(OnUserDataGo);
            UserPathSelectCommand = new DelegateCommand(OnUserDataSelect);
            BackupDataGoCommand = new DelegateCommand(OnBackupDataGo);
            BackupPathSelectCommand = new DelegateCommand(OnBackupDataSelect);
            ExportDataGoCommand = new DelegateCommand(OnExportDataGo);
            ExportPathSelectCommand = new DelegateCommand(OnExportDataSelect);
            TemplateUserPathSelectCommand = new DelegateCommand(OnTemplateUserPathSelect);
            TemplateUserGoCommand = new DelegateCommand(OnTemplateUserGo);
            DatabaseConnectionCommand = new DelegateCommand(OnDatabaseConnection);
            // Runs after the commands are created; it can throw a wrapped exception, which stops
            // construction.
            LoadParameters();
        }

        #endregion

        #region Commands

        public DelegateCommand ProgramGoCommand { get; set; }
        public void OnProgramGo()
        {
            // Directory.Exists returns false for null, empty or missing paths, so the command then
            // does nothing.
            if (Directory.Exists(ProgramPath))
            {
                // Passing a folder to Process.Start opens it in the shell's file browser.
                Process.Start(ProgramPath);
            }
        }

        public DelegateCommand UserDataGoCommand { get; set; }
        public void OnUserDataGo()
        {
            if (Directory.Exists(UserDataPath))
            {
                Process.Start(UserDataPath);
            }
        }

        public DelegateCommand UserPathSelectCommand { get; set; }
        /// <summary>
        /// Unlike the backup, export and template selections, this changes only the UserDataPath
        /// property; nothing is written to the settings file or to Folders.
        /// </summary>
        public void OnUserDataSelect()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.UserDataPath;
            dialog.Description = "Wybierz nową lokalizację szablonów wydruków programu";

            if (DialogResult.OK == dialog.ShowDialog())
            {
                UserDataPath = dialog.SelectedPath + @"\";
            }
        }

        public DelegateCommand BackupDataGoCommand { get; set; }
        public void OnBackupDataGo()
        {
            if (Directory.Exists(BackupDataPath))
            {
                Process.Start(BackupDataPath);
            }
        }

        public DelegateCommand BackupPathSelectCommand { get; set; }
        public void OnBackupDataSelect()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.BackupDataPath;
            dialog.Description = "Wybierz nową lokalizację kopii baz danych programu";

            if (DialogResult.OK == dialog.ShowDialog())
            {
                // Choosing C:\Data\Backups gives "C:\Data\Backups\". This is compared with
                // BackupDataPath as an exact, case-sensitive string, so the same folder with
                // different casing or no trailing backslash counts as a change.
                string newPath = dialog.SelectedPath + @"\";

                if (newPath != BackupDataPath)
                {

                    // The settings file edited here is the one named by
                    // ConfigurationFileChanger.SettingsFile, not the application configuration
                    // read in LoadParameters.
                    string configFile = ConfigurationFileChanger.SettingsFile;
                    try
                    {
                        string config = "backups_path";
                        XElement settingsFile = XElement.Load(configFile);
                        bool IsValueSet = false;
                        // Descendants searches at any depth and matches on local name regardless
                        // of namespace; every matching element is overwritten, not just the first
                        // one.
                        foreach (XElement element in settingsFile.Descendants())
                        {
                            if (element.Name.LocalName == config)
                            {
                                element.Value = newPath;
                                IsValueSet = true;
                            }
                        }
                        // With no match, a new element without a namespace is added directly under
                        // the root.
                        if (!IsValueSet) { settingsFile.Add(new XElement(XName.Get(config), newPath)); }
                        // The file is saved before the property and Folders change, so if saving
                        // throws, both keep the old path.
                        settingsFile.Save(configFile);
                        BackupDataPath = newPath;
                        Folders.SetBackupPath(BackupDataPath);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in loading, editing, saving or updating Folders is thrown
                        // again, wrapped with the settings file path and with the original error
                        // as the inner exception.
                        throw new Exception(string.Format("Error occured while reading configuration parameters from file: {0}.", configFile),
                            ex);
                    }
                }

            }
        }

        public DelegateCommand ExportDataGoCommand { get; set; }
        public void OnExportDataGo()
        {
            if (Directory.Exists(ExportDataPath))
            {
                Process.Start(ExportDataPath);
            }
        }

        public DelegateCommand ExportPathSelectCommand { get; set; }
        public void OnExportDataSelect()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.ExportDataPath;
            dialog.Description = "Wybierz nową lokalizację eksportu danych programu";

            if (DialogResult.OK == dialog.ShowDialog())
            {
                // Follows the same sequence as the backup selection, but uses the exports_path
                // element and Folders.SetExportsPath.
                string newPath = dialog.SelectedPath + @"\";

                if (newPath != ExportDataPath)
                {

                    string configFile = ConfigurationFileChanger.SettingsFile;
                    try
                    {
                        string config = "exports_path";
                        XElement settingsFile = XElement.Load(configFile);
                        bool IsValueSet = false;
                        foreach (XElement element in settingsFile.Descendants())
                        {
                            if (element.Name.LocalName == config)
                            {
                                element.Value = newPath;
                                IsValueSet = true;
                            }
                        }
                        if (!IsValueSet) { settingsFile.Add(new XElement(XName.Get(config), newPath)); }
                        settingsFile.Save(configFile);
                        ExportDataPath = newPath;
                        Folders.SetExportsPath(ExportDataPath);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Error occured while reading configuration parameters from file: {0}.", configFile),
                            ex);
                    }
                }

            }
        }

        public DelegateCommand DatabaseConnectionCommand { get; set; }
        private void OnDatabaseConnection()
        {
            // Opens settings.config from the base directory with whatever program the shell
            // associates with the file, so the connection can be edited by hand.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.config");
            Process.Start(path);
        }

        public DelegateCommand TemplateUserPathSelectCommand { get; set; }
        /// <summary>
        /// Getter-only, so it can be assigned only in the constructor.
        /// </summary>
        public DelegateCommand TemplateUserGoCommand { get; }
        public void OnTemplateUserPathSelect()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = this.TemplateUserPath;
            dialog.Description = "Wybierz nową lokalizację szablonów użytkownika";

            if (DialogResult.OK == dialog.ShowDialog())
            {
                // Follows the same sequence as the backup selection, using the templates_path
                // element; Folders.TemplatesUserPath is assigned directly instead of through a
                // setter method.
                string newPath = dialog.SelectedPath + @"\";

                if (newPath != TemplateUserPath)
                {

                    string configFile = ConfigurationFileChanger.SettingsFile;
                    try
                    {
                        string config = "templates_path";
                        XElement settingsFile = XElement.Load(configFile);
                        bool IsValueSet = false;
                        foreach (XElement element in settingsFile.Descendants())
                        {
                            if (element.Name.LocalName == config)
                            {
                                element.Value = newPath;
                                IsValueSet = true;
                            }
                        }
                        if (!IsValueSet) { settingsFile.Add(new XElement(XName.Get(config), newPath)); }
                        settingsFile.Save(configFile);
                        TemplateUserPath = newPath;
                        Folders.TemplatesUserPath = TemplateUserPath;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("Error occured while reading configuration parameters from file: {0}.", configFile),
                            ex);
                    }
                }

            }
        }

        public DelegateCommand UserTemplateGoCommand { get; set; }
        private void OnTemplateUserGo()
        {
            // Like the other open commands, a missing folder does nothing.
            if (Directory.Exists(TemplateUserPath))
            {
                Process.Start(TemplateUserPath);
            }
        }
        #endregion

        #region Properties

        public string ProgramPath
        {
            get { return _programPath; }
            set { SetProperty(ref _programPath, value, () => ProgramPath); }
        }

        public string UserDataPath
        {
            get { return _userDataPath; }
            set { SetProperty(ref _userDataPath, value, () => UserDataPath); }
        }

        public string TemplateUserPath
        {
            get { return _templateUserPath; }
            set { SetProperty(ref _templateUserPath, value, () => TemplateUserPath); }
        }

        public string BackupDataPath
        {
            get { return _backupDataPath; }
            set { SetProperty(ref _backupDataPath, value, () => BackupDataPath); }
        }

        public string ExportDataPath
        {
            get { return _exportDataPath; }
            set { SetProperty(ref _exportDataPath, value, () => ExportDataPath); }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { SetProperty(ref _connectionString, value, () => ConnectionString); }
        }
        #endregion

        #region Private Methods

        private void LoadParameters()
        {
            // The folder values are copies taken when the dialog opens; later changes to Folders
            // do not update them.
            this.ProgramPath = AppDomain.CurrentDomain.BaseDirectory;
            this.UserDataPath = Folders.UserDataPath;
            this.BackupDataPath = Folders.BackupsPath;
            this.ExportDataPath = Folders.ExportsPath;

            this.TemplateUserPath = Folders.TemplatesUserPath;

            var doc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while the file loads.
            doc.XmlResolver = null;

            try
            {

                // This is the AppDomain's own configuration file, separate from settings.config
                // and ConfigurationFileChanger.SettingsFile.
                string configPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                // Load the file into the parser
                doc.Load(configPath);

                // Loop through all nodes
                foreach (XmlNode config in doc.DocumentElement.ChildNodes)
                {
                    // Walks root, then hibernate-configuration, then session-factory, then its
                    // child elements. Name comparisons are exact and include any namespace prefix.
                    if (config.Name == "hibernate-configuration")
                    {
                        foreach (XmlNode sessionFactory in config.ChildNodes)
                        {
                            if (sessionFactory.Name == "session-factory")
                            {
                                foreach (XmlNode connection in sessionFactory.ChildNodes)
                                {
                                    // Only nodes that have attributes are checked. The break
                                    // leaves only the innermost loop, so a later session-factory
                                    // with a matching entry would overwrite the value.
                                    if (connection.Attributes != null && connection.Attributes.Count > 0)
                                        if (connection.Attributes.GetNamedItem("name").Value == "connection.connection_string")
                                        {
                                            // Trims surrounding whitespace from the text. If no
                                            // entry matches, ConnectionString stays null.
                                            this.ConnectionString = connection.InnerText.Trim();
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Wraps any load or parse failure together with the original exception.
                throw new Exception("Bład podczas odczytu pliku konfiguracyjnego aplikacji! ", ex);
            }
        }

        #endregion
    }
}
