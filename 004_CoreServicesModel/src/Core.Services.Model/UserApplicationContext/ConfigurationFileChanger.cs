using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Ellenia.Core.Services.Model
{
    public class ConfigurationFileChanger
    {
        #region Properties

        /// <summary>
        /// Static and overwritten by every new instance, so the last construction wins for all
        /// readers.
        /// </summary>
        public static string TemplateFile;
        public static string SettingsFile;
        #endregion

        #region Methods

        /// <summary>
        /// Changes current domain configuration file to the new one based on merging of specified template and
        /// parameters files. If parameters are not specified default ones are used.
        /// </summary>
        /// <param name="settingsFile">Path to the file with new configuration parameters.</param>
        /// <param name="templateFile">Path to the file containing template of the new configuration file.</param>
        /// <exception cref="System.Exception>">If any problems occured.</exception>
        public ConfigurationFileChanger(string settingsFile = null, string templateFile = null)
        {
            // These defaults are relative paths, resolved against the current directory when the
            // files are read.
            TemplateFile = templateFile ?? "Template.config";
            SettingsFile = settingsFile ?? "Settings.config";
            // The merged text must be written before the reload, or the configuration system would
            // read the old contents again.
            UpdateConfigFile();
            ChangeConfigFile();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Builds configuration file based on its template and parameters settings.
        /// </summary>
        private void UpdateConfigFile()
        {
            var configurationMerger = new ConfigurationMerger
                {
                    OutputFilePath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                    ParameterFilePath = SettingsFile,
                    TemplateFilePath = TemplateFile
                };
            // The merge builds the text in memory; only the second call writes the file, and only
            // when the result is non-empty.
            configurationMerger.MergeConfiguration();
            configurationMerger.UpdateOutputConfiguration();
        }

        /// <summary>
        /// Changes the current domain configuration file to the new one.
        /// </summary>
        private void ChangeConfigFile()
        {
            ChangeConfigFilePathForCurrentDomain();
            PrepareConfigFileReloading();
            ForceConfigFileReloading();
        }

        /// <summary>
        /// Forces the configuration manager reading a new configuration file.
        /// </summary>
        private static void ForceConfigFileReloading()
        {
            try
            {
                // Runs after the reset so this first access goes through a freshly built
                // configuration system.
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).Save();
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a plain Exception naming the file, with the
                // original kept as the inner exception.
                throw new Exception(string.Format("Exception occured while forcing reloading for config file: {0}.",
                                                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), e);
            }
        }

        /// <summary>
        /// Prepares the configuration manager reading specified configuration file.
        /// </summary>
        private static void PrepareConfigFileReloading()
        {
            try
            {
                FieldInfo[] fields = null;
                var innerClass = typeof(ConfigurationManager).GetNestedType("InitState", BindingFlags.NonPublic);
                if (innerClass != null)
                {
                    fields = innerClass.GetFields();
                }

                FieldInfo initStateField = typeof(ConfigurationManager).GetField("s_initState",
                                                                            BindingFlags.NonPublic | BindingFlags.Static);
                FieldInfo configSystemField = typeof(ConfigurationManager).GetField("s_configSystem",
                                                                             BindingFlags.NonPublic | BindingFlags.Static);
                // These are non-public members of ConfigurationManager reached by name. If any of
                // them is missing, the reset is skipped and no error is raised.
                if (initStateField != null && configSystemField != null && fields != null)
                {
                    // The state value is picked by its position among the nested type's fields.
                    // Clearing the cached configuration system makes the next access build a new
                    // one from the file.
                    initStateField.SetValue(null, fields[1].GetValue(null));
                    configSystemField.SetValue(null, null);
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Exception occured while preparing reloading for config file: {0}.",
                                                    AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), e);
            }
        }

        /// <summary>
        /// Replaces current domain configuration file with the new one.
        /// </summary>
        private static void ChangeConfigFilePathForCurrentDomain()
        {
            try
            {
                // Points APP_CONFIG_FILE at the same file that was just written.
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Exception occured while configuration file path for domain {0} to {1}.",
                                                    AppDomain.CurrentDomain.FriendlyName, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), e);
            }
        }

        #endregion
    }
}
