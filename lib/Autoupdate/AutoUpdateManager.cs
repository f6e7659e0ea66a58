using System;
using System.Timers;

namespace TelteRo.Autoupdate
{
    // PLACEHOLDER (issue 7): signatures only.
    public class AutoUpdateManager
    {
        public FeedDownloader FeedDownloader { get; } = new FeedDownloader();

        public Installer Installer { get; } = new Installer();

        public Timer PollingTimer { get; } = new Timer();

        public void StopTasks() => throw new NotImplementedException();
    }

    public class FeedDownloader
    {
        public void RequestCheckForUpdate() => throw new NotImplementedException();
    }

    public class Installer
    {
        public event EventHandler<UpdatePackageInstallResultEventArgs> InstallEnded;

        public string ApplicationRootDirectoryPath { get; set; }

        public string DownloadDirectoryPath { get; set; }
    }

    public class UpdatePackageInstallResult
    {
        public bool Succeeded { get; set; }

        public Version PackageVersion { get; set; }
    }

    public class UpdatePackageInstallResultEventArgs : EventArgs
    {
        public UpdatePackageInstallResult Result { get; set; }
    }

    public static class VersionHelper
    {
        public static Version FindNewestInstalledVersion() => throw new NotImplementedException();
    }

    public static class InstallationDirectory
    {
        public static string GetExplicitApplicationRootDirectory() => throw new NotImplementedException();
    }
}
