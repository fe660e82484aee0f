/*
 * Loads every embedded resource named Database.{version}.sql into a list sorted by the parsed
 * version, and reports the highest version as the latest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Skrypty bazy danych (PostgreSQL) zapisane w tej bibliotece jako zasoby "Database.{wersja}.sql".
    /// </summary>
    public class DatabaseUpdatesProvider : IDatabaseUpdatesProvider
    {
        private const string Prefix = "Database.";
        private const string Extension = ".sql";

        public string GetLastVersion()
        {
            // SortedList keeps its keys ascending, so Last gives the highest version; with no
            // matching resources the list is empty and Last throws.
            return GetScripts().Keys.Last().ToString();
        }

        public SortedList<Version, string> GetScripts()
        {
            var assembly = typeof(DatabaseUpdatesProvider).Assembly;
            var result = new SortedList<Version, string>();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (name.StartsWith(Prefix) && name.EndsWith(Extension))
                {
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    {
                        // Database.1.2.sql gives the key 1.2; a version found twice makes Add
                        // throw, and a middle part that is not a version makes the Version
                        // constructor throw.
                        result.Add(new Version(name.Substring(Prefix.Length, name.Length - Prefix.Length - Extension.Length)), reader.ReadToEnd());
                    }
                }
            }
            return result;
        }
    }
}
