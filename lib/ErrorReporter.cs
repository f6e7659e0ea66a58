using System;
using log4net;
using log4net.Core;

namespace TelteRo
{
    /// <summary>
    /// Takes the warnings and errors that ErrorReporterAppender hands over. App sets Instance.
    /// </summary>
    public abstract class ErrorReporter
    {
        /// <summary>
        /// The logger of a reporter's own failures; ErrorReporterAppender does not report its events.
        /// </summary>
        internal static readonly string FailureLoggerName = typeof(ErrorReporter).FullName;

        public static ErrorReporter Instance { get; set; }

        public abstract void Report(LoggingEvent loggingEvent);

        /// <summary>
        /// Logs a failed report locally, in the repository the reported event came from.
        /// </summary>
        protected static void LogFailure(string repositoryName, Exception exception)
        {
            LogManager.GetLogger(repositoryName, FailureLoggerName).Warn("Error report not sent.", exception);
        }
    }
}
