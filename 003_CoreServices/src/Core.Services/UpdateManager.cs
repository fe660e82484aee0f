using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Services
{
    /// <summary>
    /// Wyszukuje aktualizacje programu. Plik aktualizacji ma w nazwie numer wersji (np. "Ellenia_2.1.5.exe").
    /// Aktualizacje zdalne leżą w folderze lub pod adresem URL z ustawienia "Updates.Address"; pod adresem URL
    /// plik "Updates.txt" wymienia nazwy plików aktualizacji (po jednej w wierszu).
    /// </summary>
    public class UpdateManager
    {
        private readonly string _updatesPath;

        public UpdateManager(string updatesPath)
        {
            _updatesPath = updatesPath;
        }

        /// <summary>
        /// Zwraca najnowszą aktualizację z folderu aktualizacji, jeżeli jest nowsza od bieżącej wersji.
        /// </summary>
        public Update CheckLocalUpdates(Version current)
        {
            return GetNewest(Directory.GetFiles(_updatesPath).Select(Path.GetFileName), current);
        }

        /// <summary>
        /// Zwraca najnowszą aktualizację zdalną, nowszą od bieżącej wersji, i kopiuje ją do folderu aktualizacji.
        /// Aktualizacje są dostępne tylko do końca okresu aktualizacji licencji.
        /// </summary>
        public Update CheckRemoteUpdates(Version current, License license)
        {
            var address = ConfigurationManager.AppSettings["Updates.Address"];
            // Nothing is checked when no address is configured or the licence update period is
            // over. UpdatesTo equal to today counts as over.
            if (string.IsNullOrEmpty(address) || !(license.UpdatesTo > DateTime.Today))
                return null;

            // An existing directory is listed directly. Anything else is treated as a URL whose
            // Updates.txt lists the file names.
            var isFolder = Directory.Exists(address);
            using (var client = new WebClient())
            {
                var update = GetNewest(isFolder
                    ? Directory.GetFiles(address).Select(Path.GetFileName)
                    : client.DownloadString(address.TrimEnd('/') + "/Updates.txt").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), current);

                if (update != null)
                {
                    // A file with the same name already in the updates folder is overwritten.
                    var fileName = Path.Combine(_updatesPath, update.FileName);
                    if (isFolder)
                        File.Copy(Path.Combine(address, update.FileName), fileName, true);
                    else
                        client.DownloadFile(address.TrimEnd('/') + "/" + update.FileName, fileName);
                }
                return update;
            }
        }

        /// <summary>
        /// Zwraca zawartość pliku aktualizacji z folderu aktualizacji.
        /// </summary>
        public byte[] GetUpdate(Update update)
        {
            return File.ReadAllBytes(Path.Combine(_updatesPath, update.FileName));
        }

        /// <summary>
        /// Zwraca najnowszą aktualizację spośród nazw plików (tylko samych nazw, bez folderów), nowszą od bieżącej wersji.
        /// </summary>
        private static Update GetNewest(IEnumerable<string> fileNames, Version current)
        {
            // The version is taken from the end of the name without extension and has two to four
            // parts: "Ellenia_2.1.5.exe" gives 2.1.5. A bare "5" does not qualify. Names
            // containing folder parts are dropped, so the Path.Combine calls stay inside the
            // updates folder. On equal versions, the first one listed wins.
            return fileNames
                .Select(x => new { FileName = x, Match = Regex.Match(Path.GetFileNameWithoutExtension(x), @"\d+(\.\d+){1,3}$") })
                .Where(x => x.Match.Success && x.FileName == Path.GetFileName(x.FileName))
                .Select(x => new Update { FileName = x.FileName, Version = new Version(x.Match.Value) })
                .Where(x => x.Version > current)
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();
        }
    }
}
