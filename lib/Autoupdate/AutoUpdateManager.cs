using System.Timers;

namespace TelteRo.Autoupdate
{
    /// <summary>
    /// Checks the update feed on each tick of <see cref="PollingTimer"/> and installs a newer package.
    /// </summary>
    public class AutoUpdateManager
    {
        public AutoUpdateManager()
        {
            this.FeedDownloader = new FeedDownloader(this.Installer);
            this.PollingTimer.Elapsed += (sender, e) => this.FeedDownloader.RequestCheckForUpdate();
        }

        public FeedDownloader FeedDownloader { get; }

        public Installer Installer { get; } = new Installer();

        public Timer PollingTimer { get; } = new Timer();

        /// <summary>
        /// Stops the timer and cancels a download in progress.
        /// </summary>
        public void StopTasks()
        {
            this.PollingTimer.Stop();
            this.FeedDownloader.CancelDownload();
        }
    }
}
