/*
 * Keeps a companion watcher executable running beside the main app. TryWatchOrStart first attaches
 * to a process id passed in /appWatcherPid; otherwise it launches the watcher exe from the start
 * directory and passes this process id as /mainAppPid. A watched process is waited on in a
 * background task. When it exits, HandleExitedProcess clears it and raises WatchedProcessExited,
 * whose own handler relaunches every five seconds while auto-start is on and no install is in
 * progress. syncRoot guards the single watchedProcess field, and TryWatchOrStart re-enters that
 * lock through the TryWatch overloads.
 */
namespace TelteRo
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using TelteRo.InstallUtil;

    using log4net;

    public class AppWatcherManager
    {
        private readonly object syncRoot = new object();

        /// <summary>
        /// Holds the process currently waited on, or null; an exit clears it only if that process
        /// is still the one stored.
        /// </summary>
        private Process watchedProcess;


        public AppWatcherManager()
        {
            // Subscribing to its own event attaches the restart loop to every exit, alongside any
            // outside subscribers.
            this.WatchedProcessExited += this.AppWatcherManager_WatchedProcessExited;
        }


        public event EventHandler WatchedProcessExited;


        #region Properties

        public ILog Log
        {
            get { return LogManager.GetLogger(this.GetType()); }
        }

        public bool IsWatching
        {
            get { return this.watchedProcess.IfDefined(p => p.HasExited == false); }
        }

        public bool AutoStartProcessAfterExit { get; set; }

        #endregion Properties


        public bool TryWatchOrStart()
        {
            lock (this.syncRoot)
            {
                if (this.TryWatch()) return true;

                return this.TryStartAndWatch();
            }
        }

        public bool TryWatch()
        {
            var pidString = CmdHelper.GetValue("/appWatcherPid");

            int pid;
            // A missing or non-numeric /appWatcherPid returns false, and TryWatchOrStart then
            // launches a new watcher.
            if (int.TryParse(pidString, out pid) == false)
            {
                return false;
            }

            return this.TryWatch(pid);
        }

        public bool TryWatch(int processId)
        {
            Process process;

            try
            {
                // GetProcessById throws when no process has that id; the error is logged and
                // reported as false.
                process = Process.GetProcessById(processId);
            }
            catch (Exception ex)
            {
                App.CurrentApp.Log.LogError(ex);
                process = null;
            }

            if (process == null)
            {
                return false;
            }

            return this.TryWatch(process);
        }

        public bool TryWatch(Process process)
        {
            Check.ThrowIfArgIsNull(process, "process");

            lock (this.syncRoot)
            {
                if (process.HasExited)
                {
                    return false;
                }

                this.watchedProcess = process;

                // Checked again after storing the process: one that exited in between is dropped,
                // and the caller, told false, starts or tries again itself.
                if (process.HasExited)
                {
                    this.watchedProcess = null;
                    return false;
                }

                // Waiting blocks, so it runs in a task. The task disposes the Process when done,
                // and the exit handling and restart loop run on that task's thread, not the UI
                // thread.
                Task.Factory.StartNew(() =>
                                          {
                                              try
                                              {
                                                  process.WaitForExit();
                                                  this.HandleExitedProcess(process);
                                              }
                                              catch (Exception ex)
                                              {
                                                  this.Log.LogWarning("[Watcher] Application cannot be watched.", new { Exception = ex });
                                              }
                                              finally
                                              {
                                                  process.Dispose();
                                              }
                                          });

                return true;
            }
        }

        public bool TryStartAndWatch()
        {
            var log = App.CurrentApp.Log;

            log.LogDebug("Starting app watcher from main app.");

            var appWatcherPath = this.GetAppWatcherExeFilePath();

            // A missing exe fails at once without retrying here; the exit loop retries every five
            // seconds.
            if (File.Exists(appWatcherPath) == false)
            {
                log.LogWarning("App watcher file '{0}' does not exists.".ToInvariantFormat(appWatcherPath));
                return false;
            }

            var arguments = this.GetAppWatcherCommandLineArguments();

            try
            {
                log.LogDebug("Starting AppWatcher: " + appWatcherPath + " " + arguments);
                var process = Process.Start(appWatcherPath, arguments);
                // A process that has already exited by this point yields false, so a calling loop
                // tries again.
                if (this.TryWatch(process))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return false;
        }

        public bool ShouldAutoStartProcessAfterExit()
        {
            // While the install flag is on, relaunches stop even if AutoStartProcessAfterExit is
            // true.
            if (this.IsInstallingFlagOn()) return false;

            if (this.AutoStartProcessAfterExit == false) return false;
            return true;
        }

        public bool IsInstallingFlagOn()
        {
            var startDir = App.CurrentApp.GetStartDirPath();
            var startParentDir = Path.GetDirectoryName(startDir);

            try
            {
                // An error while reading the flag counts as not installing, so the restart loop
                // keeps running.
                return InstallHelper.IsInstallingFlagOn(startParentDir);
            }
            catch (Exception ex)
            {
                this.Log.LogError(ex, "Installing flag on failed.");
                return false;
            }
        }


        protected virtual void OnWatchedProcessExited(EventArgs args)
        {
            this.WatchedProcessExited.Raise(this, args);
        }

        private void HandleExitedProcess(Process process)
        {
            lock (this.syncRoot)
            {
                // The exit of a process that has since been replaced is ignored and raises no
                // event.
                if (this.watchedProcess != process) return;

                this.watchedProcess = null;
            }

            // Raised outside the lock: the restart loop sleeps between its tries.
            this.OnWatchedProcessExited(EventArgs.Empty);
        }

        private void AppWatcherManager_WatchedProcessExited(object sender, EventArgs e)
        {
            this.Log.LogWarning("App watcher process exited.");

            // Both conditions are checked again on each pass, so clearing
            // AutoStartProcessAfterExit or raising the install flag ends the loop within five
            // seconds.
            while (this.ShouldAutoStartProcessAfterExit())
            {
                if (this.TryStartAndWatch())
                {
                    return;
                }

                Thread.Sleep(TimeSpan.FromSeconds(5));
            }
        }

        private string GetAppWatcherExeFilePath()
        {
            var startDir = App.CurrentApp.GetStartDirPath();
            return Path.Combine(startDir, "TelteRoWatcher.exe");
        }

        private string GetAppWatcherCommandLineArguments()
        {
            // For example, if this process id is 4120, /mainAppPid becomes "4120", replacing any
            // earlier value. /appWatcherPid is dropped, and the other original arguments, without
            // the program path, are passed on.
            var processIdFormatted = "{0}".ToInvariantFormat(Process.GetCurrentProcess().Id);

            var arguments = Environment.GetCommandLineArgs().Skip(1).ToArray();
            arguments = CmdHelper.ReplaceOrAddValue(arguments, "/mainAppPid", processIdFormatted);
            arguments = CmdHelper.RemoveValue(arguments, "/appWatcherPid");

            return CmdHelper.ToString(arguments);
        }
    }
}
