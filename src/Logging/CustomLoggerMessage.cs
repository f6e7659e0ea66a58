/*
 * Plain settable pair of a log4net level and its rendered text, built by CustomLogger per event.
 */
using log4net.Core;

namespace TelteRo.Logging
{
    public class CustomLoggerMessage
    {
        public Level Level {get;set;}
        public string Message { get; set; }

        public CustomLoggerMessage(Level level, string logMessage)
        {
            Level = level;
            Message = logMessage;
        }
    }
}
