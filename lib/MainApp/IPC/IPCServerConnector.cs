using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace TelteRo.MainApp.IPC
{
    /// <summary>
    /// The app's end of the watcher's named pipe: each line the watcher writes arrives as
    /// <see cref="MessageReceived"/>; a broken pipe or a failed read as <see cref="ErrorOccured"/>.
    /// </summary>
    public class IPCServerConnector
    {
        /// <summary>
        /// The pipe the watcher hosts.
        /// </summary>
        public const string PipeName = "TelteRo.MainApp.IPC";

        private const int ConnectTimeoutMilliseconds = 1000;

        public event EventHandler<ValueEventArgs<string>> MessageReceived;

        public event EventHandler<ExceptionEventArgs> ErrorOccured;

        /// <summary>
        /// Connects to the watcher's pipe, throwing when no server answers within a second, and
        /// then reads its lines on a background thread.
        /// </summary>
        public void Connect()
        {
            // Both ways, though the app only reads: the watcher's read on its end waits for the
            // disconnect.
            var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            try
            {
                pipe.Connect(ConnectTimeoutMilliseconds);
            }
            catch
            {
                pipe.Dispose();
                throw;
            }

            new Thread(() => this.ReadLines(pipe)) { IsBackground = true }.Start();
        }

        private void ReadLines(Stream pipe)
        {
            using (var reader = new StreamReader(pipe))
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        this.MessageReceived.Raise(this, new ValueEventArgs<string>(line));
                    }

                    this.ErrorOccured.Raise(this, new ExceptionEventArgs(new IOException("The IPC server closed the pipe.")));
                }
                catch (IOException ex)
                {
                    this.ErrorOccured.Raise(this, new ExceptionEventArgs(ex));
                }
            }
        }
    }
}
