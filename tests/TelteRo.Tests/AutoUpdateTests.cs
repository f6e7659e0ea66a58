/*
 * Drives AutoUpdateManager end to end inside a fresh random temp folder: a feed JSON file and zip
 * packages are written side by side, the manager reads the feed through a file URI, and every
 * InstallEnded result is collected into a list that the assertions read. One test lets the polling
 * timer start the check. The others call RequestCheckForUpdate directly and assert right after it
 * returns, so they rely on the install having ended by then. One test serves the package from a
 * loopback HTTP listener that never answers, to check that StopTasks ends a pending download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelteRo.Autoupdate;
using TelteRo.InstallUtil;
using Xunit;

namespace TelteRo.Tests
{
    public class AutoUpdateTests
    {
        private static readonly Version Running = new Version(0, 1, 122, 6838);

        private readonly string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Locked in the InstallEnded handler, because a timer-driven install can end on another
        /// thread while the test thread polls Count.
        /// </summary>
        private readonly List<UpdatePackageInstallResult> results = new List<UpdatePackageInstallResult>();

        private string Root => Path.Combine(this.tempPath, "root");

        private string FeedPath => Path.Combine(this.tempPath, "feed", "feed.json");

        [Fact]
        public void TimerTickInstallsNewerPackage()
        {
            var manager = this.CreateManager(Running);
            Directory.CreateDirectory(Path.Combine(this.Root, "logs"));
            this.WriteFeed("0.1.123.0", this.WritePackage("package.zip"));

            // A 50 ms interval makes the first tick come quickly. WaitUntil gives up after 10
            // seconds without failing, so a missed install shows up at results[0] instead.
            manager.PollingTimer.Interval = 50;
            manager.PollingTimer.Start();
            WaitUntil(() => this.results.Count > 0);
            manager.StopTasks();

            Assert.False(manager.PollingTimer.Enabled);
            Assert.True(this.results[0].Succeeded);
            Assert.Equal(new Version(0, 1, 123, 0), this.results[0].PackageVersion);
            // WritePackage writes "app" into each file, so this text proves that the package was
            // unpacked into a folder named after the feed version.
            Assert.Equal("app", File.ReadAllText(Path.Combine(this.Root, "0.1.123.0", "TelteRo.exe")));
            Assert.False(InstallHelper.IsInstallingFlagOn(this.Root));
            Assert.Equal(new Version(0, 1, 123, 0), VersionHelper.FindNewestInstalledVersion(this.Root));
        }

        [Fact]
        public void PackageNotNewerOrUnreadableFeedInstallsNothing()
        {
            // Runs as 2.0, so that each of the three feeds below has a different reason to be
            // skipped.
            var manager = this.CreateManager(new Version(2, 0));
            var package = this.WritePackage("package.zip");

            // Not newer than the running version.
            this.WriteFeed("2.0", package);
            manager.FeedDownloader.RequestCheckForUpdate();

            // Newer than the running version, not newer than an installed one.
            Directory.CreateDirectory(Path.Combine(this.Root, "3.0"));
            // The empty "3.0" folder stands as an installed version: 2.5 is newer than the running
            // 2.0 but not newer than 3.0.
            this.WriteFeed("2.5", package);
            manager.FeedDownloader.RequestCheckForUpdate();

            // No feed at all.
            File.Delete(this.FeedPath);
            // With the feed file gone, the check must end without throwing and without an install
            // result.
            manager.FeedDownloader.RequestCheckForUpdate();

            Assert.Empty(this.results);
            Assert.Equal(new[] { Path.Combine(this.Root, "3.0") }, Directory.GetDirectories(this.Root));
            // None of the three checks may have left a download behind.
            Assert.Empty(Directory.GetFiles(manager.Installer.DownloadDirectoryPath));
        }

        [Fact]
        public void BrokenPackageFailsWithoutInstalledVersion()
        {
            var manager = this.CreateManager(Running);
            var package = this.WritePackage("broken.zip");
            // The second entry's local header is spoilt: the first entry unpacks, the second throws.
            var bytes = File.ReadAllBytes(package);
            // The search starts at 4 to skip the first entry's header at offset 0. ASCII decoding
            // turns each byte into exactly one char, so the char index equals the byte index.
            // Zeroing the signature's first byte breaks the second entry only.
            var second = Encoding.ASCII.GetString(bytes).IndexOf("PK\x03\x04", 4, StringComparison.Ordinal);
            bytes[second] = 0;
            File.WriteAllBytes(package, bytes);
            this.WriteFeed("0.1.123.0", package);

            manager.FeedDownloader.RequestCheckForUpdate();

            // A failed install must still report its version, clear the installing flag and leave
            // no version folder.
            Assert.False(Assert.Single(this.results).Succeeded);
            Assert.Equal(new Version(0, 1, 123, 0), this.results[0].PackageVersion);
            Assert.False(InstallHelper.IsInstallingFlagOn(this.Root));
            Assert.Null(VersionHelper.FindNewestInstalledVersion(this.Root));
        }

        [Fact]
        public void StopTasksCancelsDownload()
        {
            var manager = this.CreateManager(Running);
            var listener = new HttpListener();
            var prefix = Loopback.FreeAddress() + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            try
            {
                this.WriteFeed("0.1.123.0", prefix + "package.zip");
                // Runs on another task, because the check blocks while the unanswered download
                // waits.
                var check = Task.Run(() => manager.FeedDownloader.RequestCheckForUpdate());
                // The package request is taken and never answered.
                var context = listener.GetContextAsync();
                // Proves the download had started before StopTasks is called.
                Assert.True(context.Wait(5000));

                manager.StopTasks();

                // The check must return within 5 seconds of StopTasks, with no install result.
                Assert.True(check.Wait(5000));
                Assert.Empty(this.results);
            }
            finally
            {
                listener.Close();
            }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (condition() == false && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }
        }

        private AutoUpdateManager CreateManager(Version running)
        {
            var manager = new AutoUpdateManager();
            manager.Installer.ApplicationRootDirectoryPath = this.Root;
            manager.Installer.DownloadDirectoryPath = Path.Combine(this.tempPath, "download");
            manager.FeedDownloader.FeedAddress = new Uri(this.FeedPath).AbsoluteUri;
            manager.FeedDownloader.CurrentVersion = running;
            manager.Installer.InstallEnded += (sender, e) =>
            {
                lock (this.results)
                {
                    this.results.Add(e.Result);
                }
            };
            Directory.CreateDirectory(this.Root);
            Directory.CreateDirectory(manager.Installer.DownloadDirectoryPath);
            Directory.CreateDirectory(Path.GetDirectoryName(this.FeedPath));
            return manager;
        }

        /// <summary>
        /// Each file name gets its own source folder, so two packages never mix their contents.
        /// CreateFromDirectory throws if the zip already exists, so each name can be used only once
        /// per test.
        /// </summary>
        private string WritePackage(string fileName)
        {
            var source = Path.Combine(this.tempPath, "source", fileName);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "TelteRo.exe"), "app");
            File.WriteAllText(Path.Combine(source, "TelteRo.Core.dll"), "app");
            var path = Path.Combine(Path.GetDirectoryName(this.FeedPath), fileName);
            ZipFile.CreateFromDirectory(source, path);

            return path;
        }

        private void WriteFeed(string version, string package)
        {
            // A package in the feed's folder is named relative to the feed.
            var relative = package.StartsWith("http") ? package : Path.GetFileName(package);
            // Built by concatenation without escaping, so the version and package name must not
            // contain quotes.
            File.WriteAllText(this.FeedPath, "{ \"version\": \"" + version + "\", \"package\": \"" + relative + "\" }");
        }
    }
}
