/*
 * Runs Broker against an HttpListener on a free loopback address that plays the platform. Serve
 * records each request as "METHOD path" and answers login and commands with 200 only for the token
 * "good", 401 for any other token and 404 for every other path. The constructor points the shared
 * ConnectorSettings singleton at the listener and loads the plug-ins; Dispose restores the
 * previous token and address. The Collection attribute runs these tests one at a time with others
 * in the same collection, because all of them change that singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using Xunit;

namespace TelteRo.Tests
{
    [Collection("ConnectorSettings")]
    public class BrokerTests : IDisposable
    {
        /// <summary>
        /// None of these commands carries data. Printer and KeyCutter match loaded plug-ins and
        /// Toaster matches none. Only c1 has a createdUtc value.
        /// </summary>
        private const string Commands = @"[
            { ""id"": ""c1"", ""deviceTypeName"": ""Printer"", ""deviceName"": ""Desk"", ""displayName"": ""Receipt"", ""sequenceNumber"": 1, ""createdUtc"": ""2025-05-01T10:00:00Z"" },
            { ""id"": ""c2"", ""deviceTypeName"": ""KeyCutter"", ""deviceName"": ""Door"", ""displayName"": ""Key"", ""sequenceNumber"": 2 },
            { ""id"": ""c3"", ""deviceTypeName"": ""Toaster"", ""deviceName"": ""Kitchen"", ""displayName"": ""Toast"", ""sequenceNumber"": 3 } ]";

        /// <summary>
        /// Read before the constructor changes the settings, so Dispose can put the previous values
        /// back.
        /// </summary>
        private readonly string oldToken = ConnectorSettings.Instance.ConnectorToken;
        private readonly string oldAddress = ConnectorSettings.Instance.PlatformAddress;
        private readonly HttpListener listener = new HttpListener();
        private readonly PluginManager plugins = new PluginManager();
        private readonly Broker broker;
        /// <summary>
        /// Filled on the Serve thread under a lock on the list itself.
        /// </summary>
        private readonly List<string> requests = new List<string>();
        private readonly string address = Loopback.FreeAddress();

        public BrokerTests()
        {
            this.listener.Prefixes.Add(this.address + "/");
            this.listener.Start();
            // Serve loops until Close makes GetContext throw.
            Task.Run(() => this.Serve());
            ConnectorSettings.Instance.PlatformAddress = this.address;

            // Loaded as App.TouchReferencedAssemblies loads them, then joined as App.InitConnector joins them.
            GC.KeepAlive(typeof(Modules.PrintingModule.PrintingPlugin).Assembly);
            // Load exceptions are discarded here; CommandListTests checks them.
            this.plugins.DiscoverAndLoadAllPlugins(out _);
            this.broker = new Broker { Plugins = this.plugins };
        }

        public void Dispose()
        {
            this.listener.Close();
            ConnectorSettings.Instance.ConnectorToken = this.oldToken;
            ConnectorSettings.Instance.PlatformAddress = this.oldAddress;
        }

        [Fact]
        public void AcceptedLoginHandsTheCommandsToThePluginsAndListsThem()
        {
            ConnectorSettings.Instance.ConnectorToken = "good";
            LoginData loginData = null;
            var downloading = new List<bool>();
            this.broker.LoginSucceeded += (s, e) => loginData = e.Value;
            this.broker.IsDownloadingCommandsChanged += (s, e) => downloading.Add(this.broker.IsDownloadingCommands);

            var viewModel = this.InitAndWaitForTheCommands();

            Assert.True(viewModel.IsLoggedIn);
            Assert.Equal("Test connector", loginData.ConnectorName);
            // The downloading flag is raised once and then lowered once, in that order.
            Assert.Equal(new[] { true, false }, downloading);
            Assert.False(viewModel.IsDownloadingCommands);
            // Commands without data fail and stay listed; the one for an unknown device type is left out.
            Assert.Equal(new[] { "KeyCutter/Door/c2:Failed", "Printer/Desk/c1:Failed" }, ListedPaths(viewModel).OrderBy(p => p));
            // The createdUtc string from the platform must reach the plug-in unchanged.
            Assert.Equal("2025-05-01T10:00:00Z", this.plugins.GetCommands().Single(c => c.Id == "c1").CreatedUtc);
        }

        [Fact]
        public void RefusedBlankOrUnreachableLoginRequestsTheToken()
        {
            // Built before Init, so that its handler counts every token request, including the one
            // made during Init.
            var viewModel = new MainWindowViewModel(this.plugins, this.broker);
            var requested = 0;
            viewModel.ConnectorTokenRequested += (s, e) => requested++;

            ConnectorSettings.Instance.ConnectorToken = "bad";
            // The token "bad" gets a 401 from Serve, which counts as the first token request.
            this.broker.Init();
            Assert.Equal(1, requested);
            Assert.Contains("POST /api/connector/login", this.requests);

            // A blank token is not sent.
            var sent = this.requests.Count;
            ConnectorSettings.Instance.ConnectorToken = " ";
            this.broker.ReloadSettings();
            this.broker.Login();
            Assert.Equal(2, requested);
            Assert.Equal(sent, this.requests.Count);

            ConnectorSettings.Instance.ConnectorToken = "good";
            // A fresh free address has no listener, so even the good token fails and this is the
            // third token request.
            ConnectorSettings.Instance.PlatformAddress = Loopback.FreeAddress();
            this.broker.ReloadSettings();
            this.broker.Login();
            Assert.Equal(3, requested);

            Assert.False(viewModel.IsLoggedIn);
            Assert.Empty(viewModel.CommandList.DeviceTypes);
        }

        [Fact]
        public void ChangedTokenEndsTheSessionAndClearsTheCommands()
        {
            ConnectorSettings.Instance.ConnectorToken = "good";
            var viewModel = this.InitAndWaitForTheCommands();

            // Reloading with an unchanged token keeps the session and the two listed commands.
            this.broker.ReloadSettings();
            Assert.True(viewModel.IsLoggedIn);
            Assert.Equal(2, ListedPaths(viewModel).Length);

            // A new token ends the session and empties both the view model and the plug-ins.
            ConnectorSettings.Instance.ConnectorToken = "other";
            this.broker.ReloadSettings();
            Assert.False(viewModel.IsLoggedIn);
            Assert.Empty(viewModel.CommandList.DeviceTypes);
            Assert.Empty(this.plugins.GetCommands());
        }

        [Fact]
        public void PingFailsWithItsExceptionWhenNotConnected()
        {
            // Before any login, the ping must fail with an exception instead of throwing.
            Assert.False(this.broker.PingWebsocket(out var exception));
            Assert.Contains("Not logged in", exception.Message);

            // This listener serves no WebSocket: the connector is logged in without one.
            ConnectorSettings.Instance.ConnectorToken = "good";
            this.broker.Init();
            Assert.True(this.broker.IsLoggedIn);
            // Serve answers the socket path with 404, yet the broker must stay logged in.
            Assert.Contains("GET /api/connector/socket", this.requests);
            Assert.False(this.broker.PingWebsocket(out exception));
            Assert.Contains("not open", exception.Message);
        }


        /// <summary>
        /// Gives one path per listed command, for example "Printer/Desk/c1:Failed".
        /// </summary>
        private static string[] ListedPaths(MainWindowViewModel viewModel) => viewModel.CommandList.DeviceTypes
            .SelectMany(t => t.Devices.SelectMany(d => d.Commands.Select(c => t.Name + "/" + d.Name + "/" + c.Id + ":" + c.State))).ToArray();

        /// <summary>
        /// The view model comes once the plug-ins are done, as the plug-ins' threads would
        /// otherwise change its lists at once (the app's GuiSync puts them on the UI thread).
        /// </summary>
        private MainWindowViewModel InitAndWaitForTheCommands()
        {
            this.broker.Init();
            var watch = Stopwatch.StartNew();
            // c1 and c2 have no data, so both end up Failed; the Toaster command never reaches a
            // plug-in. The wait fails the test after 5 seconds.
            while (this.plugins.GetCommands().Count(c => c.State == PluginCommandState.Failed) < 2)
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), "The plug-ins did not work the commands.");
                Thread.Sleep(20);
            }

            return new MainWindowViewModel(this.plugins, this.broker);
        }

        /// <summary>
        /// The platform's login and commands; token "good" is accepted.
        /// </summary>
        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Throws once Close has stopped the listener, which ends the loop.
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // For example "POST /api/connector/login", the form the tests search for.
                var request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                lock (this.requests)
                {
                    this.requests.Add(request);
                }

                var accepted = context.Request.Headers["X-Connector-Token"] == "good";
                var body = request == "POST /api/connector/login" ? @"{ ""connectorName"": ""Test connector"" }"
                    : request == "GET /api/connector/commands" ? Commands : null;
                // Traces: login with "good" gets 200 and the connector name, login with "bad" gets
                // 401 and no body, and the socket path gets 404.
                context.Response.StatusCode = body == null ? 404 : accepted ? 200 : 401;
                if (body != null && accepted)
                {
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }

                context.Response.Close();
            }
        }
    }
}
