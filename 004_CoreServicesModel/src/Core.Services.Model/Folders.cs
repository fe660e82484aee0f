/*
 * Works out where the application keeps its files: a product-named folder under the machine-wide
 * application data folder, with subfolders for backups, exports, updates and templates. The static
 * constructor sets every path on first use and creates the missing directories. UserDataPath is
 * set first because the backup, export, update and template defaults are built by appending onto
 * it. Backup and export paths can come from app settings or the public setters, and those setters
 * ignore directory creation errors.
 */
using System;
using System.Reflection;
using System.Configuration;
using System.IO;
using System.Diagnostics;
using System.Security;

namespace Ellenia.Core.Services.Model
{
    public static class Folders
    {
        /// <summary>
        /// UserDataPath ends with a backslash, so subfolder names such as "Updates\\" append
        /// directly to give a complete directory path.
        /// </summary>
        static Folders()
        {
            UserDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                + string.Format("\\Ellenia Software\\{0}\\", GetProductName());

            if (!Directory.Exists(UserDataPath))
                Directory.CreateDirectory(UserDataPath);

            // A missing or empty app setting falls back to a folder under UserDataPath.
            SetBackupPath(ConfigurationManager.AppSettings["Folders.BackupsPath"]);
            SetExportsPath(ConfigurationManager.AppSettings["Folders.ExportsPath"]);

            UpdatesPath = UserDataPath + "Updates\\";
            if (!Directory.Exists(UpdatesPath))
                Directory.CreateDirectory(UpdatesPath);

            TemplatesPath = UserDataPath + "Szablony\\";
            if (!Directory.Exists(TemplatesPath))
                Directory.CreateDirectory(TemplatesPath);

            TemplatesUserPath = ConfigurationManager.AppSettings["Folders.TemplatesUserPath"];
            // Unlike the backup and export setters, a failure to create this directory is not
            // caught, so it escapes the static constructor.
            if (string.IsNullOrEmpty(TemplatesUserPath))
                TemplatesUserPath = TemplatesPath + "Użytkownika\\";
            if (!Directory.Exists(TemplatesUserPath))
                Directory.CreateDirectory(TemplatesUserPath);

            TemporaryPath = Path.GetTempPath();
        }

        public static string GetProductName()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // The product name comes from the running executable's version resource, so the folder
            // name depends on which program loads this class.
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(entryAssembly.Location);
            return info.ProductName;
        }

        public static void SetBackupPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                BackupsPath = DefaultBackupsPath;
            else
                BackupsPath = path;
            
            // Creation errors are swallowed, so BackupsPath keeps the requested value even when
            // the directory could not be made.
            try
            {
                if (!Directory.Exists(BackupsPath))
                    Directory.CreateDirectory(BackupsPath);
            }catch{}

       }

        public static void SetExportsPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                ExportsPath = UserDataPath + "Eksporty\\";
            else
                ExportsPath = path;

            try
            {
                if (!Directory.Exists(ExportsPath))
                    Directory.CreateDirectory(ExportsPath);
            }
            catch (Exception)
            {
            }
        }

        public static string DefaultBackupsPath
        {
            // This is recomputed on every read from the current UserDataPath.
            get { return UserDataPath + "Kopie\\"; }
        }

        public static string UserDataPath { get; private set; }
        public static string BackupsPath { get; private set; }
        /// <summary>
        /// Assigning this or UpdatesPath directly creates no directory.
        /// </summary>
        public static string TemplatesUserPath { get; set; }
        public static string TemplatesPath { get; private set; }
        public static string TemporaryPath { get; private set; }
        public static string ExportsPath { get; private set; }
        public static string UpdatesPath { get; set; }
    }
}
