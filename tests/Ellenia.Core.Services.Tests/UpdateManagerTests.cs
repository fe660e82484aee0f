/*
 * Checks how UpdateManager finds program updates named Ellenia_<version>.exe. It uses a temporary
 * local folder and the remote folder set by configuration. A local check must return the highest
 * version above the current one and ignore other files. A remote check must depend on the
 * licence's UpdatesTo date. Fetching a remote update must also make it visible locally.
 */
using System;
using System.Configuration;
using System.IO;
using Ellenia.Core.Services.Model;
using Xunit;

namespace Ellenia.Core.Services.Tests
{
    public class UpdateManagerTests : IDisposable
    {
        private readonly string _local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        // the remote folder named by the Updates.Address setting of app.config
        private readonly string _remote = Directory.CreateDirectory(ConfigurationManager.AppSettings["Updates.Address"]).FullName;

        public void Dispose()
        {
            Directory.Delete(_local, true);
            // Deletes the whole configured remote folder, not only the file this test wrote there.
            Directory.Delete(_remote, true);
        }

        [Fact]
        public void FindsNewerUpdateLocallyAndCopiesNewerOneFromRemoteFolderWhileLicenceAllows()
        {
            File.WriteAllBytes(Path.Combine(_local, "Ellenia_2.1.0.exe"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(_local, "Ellenia_2.2.0.exe"), new byte[] { 2 });
            File.WriteAllText(Path.Combine(_local, "opis.txt"), "");
            var manager = new UpdateManager(_local);

            var local = manager.CheckLocalUpdates(new Version(2, 1, 0, 0));
            Assert.Equal(new Version(2, 2, 0), local.Version);
            Assert.Equal(new byte[] { 2 }, manager.GetUpdate(local));
            Assert.Null(manager.CheckLocalUpdates(new Version(2, 2, 0, 0)));

            File.WriteAllBytes(Path.Combine(_remote, "Ellenia_2.3.1.exe"), new byte[] { 3 });

            // An UpdatesTo equal to today blocks the remote update; a date one day later allows
            // it.
            Assert.Null(manager.CheckRemoteUpdates(local.Version, new License { UpdatesTo = DateTime.Today }));
            var remote = manager.CheckRemoteUpdates(local.Version, new License { UpdatesTo = DateTime.Today.AddDays(1) });
            Assert.Equal("Ellenia_2.3.1.exe", remote.FileName);
            Assert.Equal(new byte[] { 3 }, manager.GetUpdate(remote));
            // After GetUpdate(remote), the local check finds 2.3.1, so the remote file must have
            // been copied into the local folder.
            Assert.Equal(remote.Version, manager.CheckLocalUpdates(local.Version).Version);
        }
    }
}
