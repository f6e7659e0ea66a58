/*
 * Init loads the token and address, then Login posts to the platform; a success opens the
 * WebSocket and downloads the commands at once on the caller's thread. Afterwards the Receive loop
 * runs on the thread pool and starts another download whenever the platform sends "commands". The
 * fields connectorToken, platformAddress and socket are shared by these paths: the socket is
 * swapped atomically by CloseSocket, and downloadLock keeps downloads from overlapping. Plugins
 * must be set before Init, since ReloadSettings, Login and every download call into it.
 */
using System;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using TelteRo.Modularity.Commands;

namespace TelteRo.Modularity
{
    /// <summary>
    /// Logs this connector in to the platform with the connector token, downloads the platform's
    /// commands and hands each to the plug-in for its device type. The platform's WebSocket says
    /// when the commands changed.
    /// </summary>
    public class Broker
    {
        private const string TokenHeader = "X-Connector-Token";

        private static readonly ILog Log = LogManager.GetLogger(typeof(Broker));

        /// <summary>
        /// Login runs on the UI thread at start, so a silent platform must not hold it for long.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient { Timeout = 10.Seconds() };

        /// <summary>
        /// With date parsing off, CreatedUtc keeps the exact text the platform sent instead of a
        /// DateTime that Json.NET would reformat on its way into the string property.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Downloads come both from Login on the caller's thread and from Receive on the thread
        /// pool; this lock makes them run one after another.
        /// </summary>
        private readonly object downloadLock = new object();
        private string connectorToken;
        private string platformAddress;
        /// <summary>
        /// The open WebSocket, or null; it is set only after a connect succeeds and cleared by
        /// CloseSocket.
        /// </summary>
        private ClientWebSocket socket;

        public event EventHandler<ValueChangeEventArgs<bool>> IsLoggedInChanged;

        public event EventHandler<ValueEventArgs<LoginData>> LoginSucceeded;

        public event EventHandler LoginFailed;

        public event EventHandler IsDownloadingCommandsChanged;

        public PluginManager Plugins { get; set; }

        public bool IsLoggedIn { get; private set; }

        public bool IsDownloadingCommands { get; private set; }

        public void Init()
        {
            // Runs first so the token and address are loaded; the fields start null, so any other
            // settings make it call Plugins.ClearCommands.
            this.ReloadSettings();
            this.Login();
        }

        /// <summary>
        /// On success opens the WebSocket and downloads the commands; a blank token, a refusal or
        /// an unreachable platform raise LoginFailed.
        /// </summary>
        public void Login()
        {
            LoginData loginData;
            try
            {
                if (this.connectorToken.IsEmptyOrWhitespace())
                {
                    // Thrown so that a blank token ends in the same catch as a refusal: logged,
                    // logged out and LoginFailed.
                    throw new InvalidOperationException("The connector token is blank.");
                }

                // Send throws on a non-success status or the 10-second timeout; a body of JSON
                // null gives a null LoginData, hence the null check when logging the name.
                loginData = JsonConvert.DeserializeObject<LoginData>(this.Send(HttpMethod.Post, "/api/connector/login"));
            }
            catch (Exception ex)
            {
                Log.LogWarning("[Broker] Login to the platform failed.", ex.Message);
                // A failed re-login also drops the earlier session's socket and logged-in state.
                this.CloseSocket();
                this.SetIsLoggedIn(false);
                this.LoginFailed.Raise(this, EventArgs.Empty);
                return;
            }

            Log.LogInfo("[Broker] Logged in to the platform as", loginData?.ConnectorName);
            this.SetIsLoggedIn(true);
            this.LoginSucceeded.Raise(this, new ValueEventArgs<LoginData>(loginData));
            this.OpenSocket();
            // Runs synchronously, so Login returns only after the first download has ended.
            this.ForceDownloadCommands();
        }

        /// <summary>
        /// Takes the token and address from the saved settings; when either changed, the old
        /// session ends and the plug-ins forget their commands.
        /// </summary>
        public void ReloadSettings()
        {
            var settings = ConnectorSettings.Instance;
            // Unchanged settings keep the current session and the plug-ins' commands.
            if (settings.ConnectorToken == this.connectorToken && settings.PlatformAddress == this.platformAddress)
            {
                return;
            }

            this.connectorToken = settings.ConnectorToken;
            this.platformAddress = settings.PlatformAddress;
            this.CloseSocket();
            this.SetIsLoggedIn(false);
            // The plug-ins' commands came under the old token or address, so they are dropped
            // along with the session.
            this.Plugins.ClearCommands();
        }

        public void ForceDownloadCommands()
        {
            lock (this.downloadLock)
            {
                // True inside the lock and false in finally, so listeners see each download's
                // start and end even when it fails.
                this.SetIsDownloadingCommands(true);
                try
                {
                    // A body of JSON null leaves commands null; the foreach then throws, and this
                    // ends in the catch below like any other failure.
                    var commands = JsonConvert.DeserializeObject<PluginCommand[]>(this.Send(HttpMethod.Get, "/api/connector/commands"), JsonSettings);
                    foreach (var command in commands)
                    {
                        var plugin = this.Plugins.FindPluginByDeviceType(command.DeviceTypeName);
                        if (plugin == null)
                        {
                            Log.LogWarning("[Broker] No plug-in takes the command's device type.", command.Id + " " + command.DeviceTypeName);
                        }
                        else
                        {
                            // The result is not used: a command downloaded again after a later
                            // "commands" notice is refused by its plug-in, which already took that
                            // id.
                            plugin.TakeCommand(command);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed download is only logged; IsLoggedIn stays as it was.
                    Log.LogError(ex, "[Broker] The commands could not be downloaded.");
                }
                finally
                {
                    this.SetIsDownloadingCommands(false);
                }
            }
        }

        /// <summary>
        /// Sends "ping" on the platform's WebSocket; the "pong" is logged when it comes.
        /// </summary>
        public bool PingWebsocket(out Exception exception)
        {
            exception = null;
            try
            {
                // Read once into a local, since CloseSocket may null the field from another thread
                // between the check and the send.
                var socket = this.socket;
                if (this.IsLoggedIn == false || socket == null)
                {
                    // Logged in without a socket means OpenSocket failed, which it only logs.
                    throw new InvalidOperationException(this.IsLoggedIn ? "The platform's WebSocket is not open." : "Not logged in to the platform.");
                }

                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("ping")), WebSocketMessageType.Text, true, CancellationToken.None)
                    .GetAwaiter().GetResult();
                Log.LogInfo("[Broker] Ping sent to the platform's WebSocket.");
                return true;
            }
            catch (Exception ex)
            {
                Log.LogWarning("[Broker] Ping to the platform's WebSocket failed.", ex.Message);
                exception = ex;
                return false;
            }
        }

        private string Send(HttpMethod method, string path)
        {
            var request = new HttpRequestMessage(method, this.platformAddress.TrimEnd('/') + path);
            request.Headers.Add(TokenHeader, this.connectorToken);
            using (var response = Http.SendAsync(request).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// A socket that does not open is only logged: the connector stays logged in.
        /// </summary>
        private void OpenSocket()
        {
            // Closing first means a re-login replaces the earlier socket; that socket's Receive
            // then fails and, no longer matching the field, logs nothing.
            this.CloseSocket();
            var uri = new UriBuilder(this.platformAddress.TrimEnd('/') + "/api/connector/socket");
            uri.Scheme = uri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
            var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader(TokenHeader, this.connectorToken);
            try
            {
                socket.ConnectAsync(uri.Uri, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Log.LogWarning("[Broker] The platform's WebSocket could not be opened.", ex.Message);
                socket.Dispose();
                return;
            }

            this.socket = socket;
            // Not awaited; Receive catches its own exceptions.
            Task.Run(() => this.Receive(socket));
        }

        private async Task Receive(ClientWebSocket socket)
        {
            // Each receive is taken as a whole message: one longer than 1024 bytes arrives in
            // pieces, each logged and compared on its own.
            var buffer = new byte[1024];
            try
            {
                WebSocketReceiveResult result;
                while ((result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None)).MessageType != WebSocketMessageType.Close)
                {
                    var message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    Log.LogInfo("[Broker] The platform's WebSocket says", message);
                    if (message == "commands")
                    {
                        // The download runs on this loop, so later messages wait until it ends.
                        this.ForceDownloadCommands();
                    }
                }

                // A close frame is only logged: IsLoggedIn and the socket field stay as they are.
                Log.LogWarning("[Broker] The platform closed its WebSocket.");
            }
            catch (Exception ex)
            {
                // A socket that this broker closed itself is no news.
                if (socket == this.socket)
                {
                    Log.LogWarning("[Broker] The platform's WebSocket failed.", ex.Message);
                }
            }
        }

        private void CloseSocket()
        {
            // Takes the socket out and nulls the field in one step, so only one caller gets a
            // socket to dispose; disposing it ends a pending ReceiveAsync with an exception.
            Interlocked.Exchange(ref this.socket, null)?.Dispose();
        }

        private void SetIsLoggedIn(bool value)
        {
            var oldValue = this.IsLoggedIn;
            // Raised only on a change, so ReloadSettings followed by a failed Login raises one
            // event, not two.
            if (oldValue != value)
            {
                this.IsLoggedIn = value;
                this.IsLoggedInChanged.Raise(this, new ValueChangeEventArgs<bool>(oldValue, value));
            }
        }

        private void SetIsDownloadingCommands(bool value)
        {
            // Unlike SetIsLoggedIn, this raises the event on every call.
            this.IsDownloadingCommands = value;
            this.IsDownloadingCommandsChanged.Raise(this, EventArgs.Empty);
        }
    }
}
