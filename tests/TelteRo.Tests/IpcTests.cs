using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using TelteRo.InstallUtil;
using TelteRo.MainApp.IPC;
using Xunit;

namespace TelteRo.Tests
{
    public class IpcTests
    {
        private const int WaitMilliseconds = 5000;

        private readonly BlockingCollection<string> messages = new BlockingCollection<string>();

        private readonly BlockingCollection<Exception> errors = new BlockingCollection<Exception>();

        /// <summary>
        /// The watcher's lines reach the app one by one, in order, as the app reads them.
        /// </summary>
        [Fact]
        public void LinesFromServerArriveAsMessages()
        {
            using (var server = this.ConnectToOwnServer())
            {
                var writer = new StreamWriter(server) { AutoFlush = true };
                writer.WriteLine("RestartApplication");
                writer.WriteLine("second line");

                Assert.True(this.messages.TryTake(out var first, WaitMilliseconds));
                Assert.Equal("RestartApplication", first);
                Assert.True(this.messages.TryTake(out var second, WaitMilliseconds));
                Assert.Equal("second line", second);
                Assert.Empty(this.errors);
            }
        }

        /// <summary>
        /// No server: Connect throws, so that the app tries again. A server that goes away: the
        /// connector reports an error and no message.
        /// </summary>
        [Fact]
        public void MissingOrLostServerIsReported()
        {
            Assert.ThrowsAny<Exception>(() => this.CreateConnector().Connect());

            this.ConnectToOwnServer().Dispose();

            Assert.True(this.errors.TryTake(out var error, WaitMilliseconds));
            Assert.NotNull(error);
            Assert.Empty(this.messages);
        }

        /// <summary>
        /// The installing flag is on exactly while the installer keeps its file in the root folder.
        /// </summary>
        [Fact]
        public void InstallingFlagFollowsFlagFile()
        {
            var rootDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.False(InstallHelper.IsInstallingFlagOn(rootDir));

            InstallHelper.SetInstallingFlag(rootDir, true);
            Assert.True(File.Exists(Path.Combine(rootDir, "installing.flag")));
            Assert.True(InstallHelper.IsInstallingFlagOn(rootDir));

            InstallHelper.SetInstallingFlag(rootDir, false);
            Assert.False(InstallHelper.IsInstallingFlagOn(rootDir));

            Directory.Delete(rootDir);
        }

        /// <summary>
        /// While the exit of the watched watcher is being handled (the restart loop sleeps between
        /// tries), another caller can still watch a process.
        /// </summary>
        [Fact]
        public void WatcherExitHandlingLeavesOtherCallersFree()
        {
            var manager = new SlowExitHandlingManager();
            try
            {
                Assert.True(manager.TryWatch(Process.Start(new ProcessStartInfo("sleep", "0.2") { UseShellExecute = false })));
                Assert.True(manager.Exited.Wait(WaitMilliseconds));

                var other = Process.Start(new ProcessStartInfo("sleep", "1") { UseShellExecute = false });
                Assert.True(Task.Run(() => manager.TryWatch(other)).Wait(WaitMilliseconds));
            }
            finally
            {
                manager.Handled.Set();
            }
        }

        private IPCServerConnector CreateConnector()
        {
            var connector = new IPCServerConnector();
            connector.MessageReceived += (s, e) => this.messages.Add(e.Value);
            connector.ErrorOccured += (s, e) => this.errors.Add(e.Exception);
            return connector;
        }

        /// <summary>
        /// A pipe server of the test's own, under the watcher's pipe name, with a connector connected.
        /// </summary>
        private NamedPipeServerStream ConnectToOwnServer()
        {
            var server = new NamedPipeServerStream(IPCServerConnector.PipeName, PipeDirection.InOut);
            var accepted = Task.Run(() => server.WaitForConnection());
            this.CreateConnector().Connect();
            Assert.True(accepted.Wait(WaitMilliseconds));
            return server;
        }

        /// <summary>
        /// Its exit handling holds on until the test lets it go.
        /// </summary>
        private class SlowExitHandlingManager : AppWatcherManager
        {
            public readonly ManualResetEventSlim Exited = new ManualResetEventSlim();

            public readonly ManualResetEventSlim Handled = new ManualResetEventSlim();

            protected override void OnWatchedProcessExited(EventArgs args)
            {
                this.Exited.Set();
                this.Handled.Wait();
            }
        }
    }
}
