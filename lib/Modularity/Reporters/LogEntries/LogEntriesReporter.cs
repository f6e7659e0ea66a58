using System;
using log4net.Core;

namespace TelteRo.Modularity.Reporters.LogEntries
{
    // PLACEHOLDER (issue 5)
    public class LogEntriesReporter : ErrorReporter
    {
        public LogEntriesReporter(string endpoint, string connectorToken)
        {
        }

        public override void Report(LoggingEvent loggingEvent) => throw new NotImplementedException();
    }
}
