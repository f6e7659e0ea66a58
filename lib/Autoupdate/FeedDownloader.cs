using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;

namespace TelteRo.Autoupdate
{
    /// <summary>
    /// Reads the update feed, a JSON object naming the newest package's "version" and its zip
    /// ("package", absolute or relative to the feed), and downloads and installs a newer package.
    /// </summary>
    public class FeedDownloader
    {
        private readonly object syncRoot = new object();

        private readonly Installer installer;

        private WebClient client;

        internal FeedDownloader(Installer installer)
        {
            this.installer = installer;
        }

        private ILog Log
        {
            get { return LogManager.GetLogger(this.GetType()); }
        }

        public string FeedAddress { get; set; } = ConfigurationManager.AppSettings["AutoUpdateFeedAddress"];

        /// <summary>
        /// The running version: the entry assembly's file version by default.
        /// </summary>
        public Version CurrentVersion { get; set; } = Version.TryParse(
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version, out var version) ? version : null;

        public void RequestCheckForUpdate()
        {
            lock (this.syncRoot)
            {
                Version packageVersion;
                string packagePath;
                using (var webClient = this.client = new WebClient())
                {
                    try
                    {
                        var feed = JObject.Parse(webClient.DownloadStringTaskAsync(this.FeedAddress).GetAwaiter().GetResult());
                        packageVersion = Version.Parse((string)feed["version"]);
                        var installedVersion = VersionHelper.FindNewestInstalledVersion(this.installer.ApplicationRootDirectoryPath);
                        // CompareTo counts any version newer than null (no running or installed version found).
                        if (packageVersion.CompareTo(this.CurrentVersion) <= 0 || packageVersion.CompareTo(installedVersion) <= 0)
                        {
                            return;
                        }

                        this.Log.LogInfo("Downloading update package.", packageVersion);
                        packagePath = Path.Combine(this.installer.DownloadDirectoryPath, packageVersion + ".zip");
                        var packageUri = new Uri(new Uri(this.FeedAddress), (string)feed["package"]);
                        webClient.DownloadFileTaskAsync(packageUri, packagePath).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        this.Log.LogWarning("Checking for update failed.", ex.Message);
                        return;
                    }
                }

                this.installer.Install(packagePath, packageVersion);
            }
        }

        internal void CancelDownload()
        {
            this.client?.CancelAsync();
        }
    }
}
