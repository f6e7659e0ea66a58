using System;
using System.Net.Http;
using System.Threading.Tasks;
using Calmezo;
using log4net.Core;
using Newtonsoft.Json;

namespace TelteRo.Modularity.Reporters.LogEntries
{
    /// <summary>
    /// Posts each event to a raw-body endpoint as one plain-text line of quoted key="value" pairs:
    /// level, token, version, key, message, exception.
    /// </summary>
    public class LogEntriesReporter : ErrorReporter
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly string endpoint;
        private readonly string connectorToken;

        public LogEntriesReporter(string endpoint, string connectorToken)
        {
            this.endpoint = endpoint;
            this.connectorToken = connectorToken;
        }

        public override void Report(LoggingEvent loggingEvent)
        {
            // The line is made on the caller's thread: log4net may reuse the event once Append returns.
            var exception = loggingEvent.ExceptionObject;
            var line = string.Join(" ",
                Field("level", loggingEvent.Level.Name),
                Field("token", this.connectorToken),
                Field("version", loggingEvent.LookupProperty("AppVersion")?.ToString()),
                Field("key", (loggingEvent.MessageObject as LogMessage)?.Key ?? exception?.GetFingerprint()),
                Field("message", loggingEvent.RenderedMessage),
                Field("exception", exception?.ToString()));
            var repositoryName = loggingEvent.Repository.Name;

            Task.Run(async () =>
            {
                try
                {
                    var response = await Client.PostAsync(this.endpoint, new StringContent(line));
                    response.EnsureSuccessStatusCode();
                }
                catch (Exception ex)
                {
                    LogFailure(repositoryName, ex);
                }
            });
        }

        /// <summary>
        /// name="value", the value JSON-escaped so that line breaks and quotes stay inside one line.
        /// </summary>
        private static string Field(string name, string value)
        {
            return name + "=" + JsonConvert.ToString(value ?? string.Empty);
        }
    }
}
