using log4net.Appender;
using log4net.Core;

namespace TelteRo
{
    // PLACEHOLDER (issue 5)
    public class ErrorReporterAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
        }
    }
}
