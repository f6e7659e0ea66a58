using System;

namespace TelteRo.Modularity
{
    // PLACEHOLDER (issue 4): signatures only.
    public class Broker
    {
        public event EventHandler<ValueChangeEventArgs<bool>> IsLoggedInChanged;

        public event EventHandler<ValueEventArgs<LoginData>> LoginSucceeded;

        public event EventHandler LoginFailed;

        public event EventHandler IsDownloadingCommandsChanged;

        public PluginManager Plugins { get; set; }

        public bool IsLoggedIn { get; private set; }

        public bool IsDownloadingCommands { get; private set; }

        public void Init() => throw new NotImplementedException();

        public void Login() => throw new NotImplementedException();

        public void ReloadSettings() => throw new NotImplementedException();

        public void ForceDownloadCommands() => throw new NotImplementedException();

        public bool PingWebsocket(out Exception exception) => throw new NotImplementedException();
    }
}
