using log4net.Core;

namespace TelteRo
{
    // PLACEHOLDER (issue 5)
    public abstract class ErrorReporter
    {
        public static ErrorReporter Instance { get; set; }

        public abstract void Report(LoggingEvent loggingEvent);
    }
}
