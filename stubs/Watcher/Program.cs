// Stand-in for the watcher (TelteRoWatcher.exe), the guard program that the app starts from its own
// folder. It hosts the app's IPC pipe, passes each line typed on its console to the connected app
// (type "RestartApplication" to ask for a restart), and starts the app again when it exits with code 1:
// <root>\<newest installed version>\TelteRo.exe, or the one in its own folder when there is no such file.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

using TelteRo.Autoupdate;
using TelteRo.MainApp.IPC;

namespace TelteRo.Watcher
{
    public static class Program
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// The connected app's end of the pipe, or null while no app is connected.
        /// </summary>
        private static StreamWriter connectedApp;

        public static int Main(string[] args)
        {
            var app = Process.GetProcessById(int.Parse(CmdHelper.GetValue(args, "/mainAppPid")));

            // Holding a handle keeps the app's exit code readable once it has exited.
            _ = app.Handle;

            new Thread(HostPipe) { IsBackground = true }.Start();
            new Thread(PassConsoleLines) { IsBackground = true }.Start();

            var appPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelteRo.exe");
            var rootPath = InstallationDirectory.GetExplicitApplicationRootDirectory();
            var restartArgs = CmdHelper.RemoveValue(args, "/mainAppPid");
            restartArgs = CmdHelper.ReplaceOrAddValue(restartArgs, "/appWatcherPid", "{0}".ToInvariantFormat(Process.GetCurrentProcess().Id));

            while (true)
            {
                app.WaitForExit();
                Console.WriteLine("App exited with code {0}.", app.ExitCode);
                if (app.ExitCode != 1)
                {
                    return 0;
                }

                var newest = VersionHelper.FindNewestInstalledVersion(rootPath);
                var newestAppPath = newest == null ? null : Path.Combine(rootPath, newest.ToString(), "TelteRo.exe");
                app = Process.Start(File.Exists(newestAppPath) ? newestAppPath : appPath, CmdHelper.ToString(restartArgs));
            }
        }

        /// <summary>
        /// Hosts the pipe for one app at a time, and again after each disconnect.
        /// </summary>
        private static void HostPipe()
        {
            while (true)
            {
                // Asynchronous, so that lines can be written while the read below waits.
                using (var server = new NamedPipeServerStream(IPCServerConnector.PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    server.WaitForConnection();
                    lock (SyncRoot)
                    {
                        connectedApp = new StreamWriter(server) { AutoFlush = true };
                    }

                    Console.WriteLine("App connected.");

                    // The app never writes: the read ends when it disconnects.
                    try
                    {
                        server.Read(new byte[1], 0, 1);
                    }
                    catch (IOException)
                    {
                    }

                    lock (SyncRoot)
                    {
                        connectedApp = null;
                    }

                    Console.WriteLine("App disconnected.");
                }
            }
        }

        private static void PassConsoleLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lock (SyncRoot)
                {
                    if (connectedApp == null)
                    {
                        Console.WriteLine("No app connected.");
                        continue;
                    }

                    try
                    {
                        connectedApp.WriteLine(line);
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("Not sent: " + ex.Message);
                    }
                }
            }
        }
    }
}
