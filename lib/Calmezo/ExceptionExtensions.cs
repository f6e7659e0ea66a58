using System;
using log4net;

namespace Calmezo
{
    /// <summary>
    /// Marks kept in an exception's Data: a fingerprint that groups its error reports, and a warning flag.
    /// </summary>
    public static class ExceptionExtensions
    {
        private const string FingerprintKey = "Calmezo.Fingerprint";
        private const string WarningKey = "Calmezo.Warning";

        public static T Fingerprint<T>(this T exception, string key) where T : Exception
        {
            exception.Data[FingerprintKey] = key;
            return exception;
        }

        public static T Warning<T>(this T exception) where T : Exception
        {
            exception.Data[WarningKey] = true;
            return exception;
        }

        /// <summary>
        /// Logs at WARN an exception marked with Warning(), at ERROR any other.
        /// </summary>
        public static void Exception(this ILog log, Exception exception)
        {
            if (exception.Data.Contains(WarningKey))
            {
                log.Warn(exception.Message, exception);
            }
            else
            {
                log.Error(exception.Message, exception);
            }
        }

        internal static string GetFingerprint(this Exception exception)
        {
            return exception.Data[FingerprintKey] as string;
        }
    }
}
