using log4net.Appender;
using log4net.Core;

namespace TelteRo
{
    /// <summary>
    /// log4net appender that hands each event to ErrorReporter.Instance, except a reporter's own failures.
    /// </summary>
    public class ErrorReporterAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            if (loggingEvent.LoggerName != ErrorReporter.FailureLoggerName)
            {
                ErrorReporter.Instance?.Report(loggingEvent);
            }
        }
    }
}
