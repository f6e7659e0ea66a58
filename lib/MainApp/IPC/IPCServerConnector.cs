using System;

namespace TelteRo.MainApp.IPC
{
    // PLACEHOLDER (issue 6): signatures only.
    public class IPCServerConnector
    {
        public const string PipeName = "TelteRo.MainApp.IPC";

        public event EventHandler<ValueEventArgs<string>> MessageReceived;

        public event EventHandler<ExceptionEventArgs> ErrorOccured;

        public void Connect() => throw new NotImplementedException();
    }
}
