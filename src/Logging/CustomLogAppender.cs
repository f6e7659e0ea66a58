/*
 * Forwards each log4net event's level and layout-rendered text to the shared CustomLogger
 * instance.
 */
using log4net.Appender;
using log4net.Core;

namespace TelteRo.Logging
{
    public class CustomLogAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            CustomLogger.Instance.Log(loggingEvent.Level, RenderLoggingEvent(loggingEvent));
        }
    }
}
