using System.Net;
using System.Net.Sockets;

namespace TelteRo.Tests
{
    internal static class Loopback
    {
        /// <summary>
        /// An address on this machine with a port that nothing listens on, e.g. http://127.0.0.1:40123.
        /// </summary>
        public static string FreeAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port;
        }
    }
}
