/*
 * Thin wrappers over log4net's ILog: each forwards to the matching level, folding an optional data
 * object into the text through WithData, and LogError also hands the exception to log4net, using
 * its message when no text is given.
 */
using System;
using log4net;

namespace TelteRo
{
    /// <summary>
    /// Log calls that take an optional data object, written after the message.
    /// </summary>
    public static class LogExtensions
    {
        public static void LogDebug(this ILog log, string message)
        {
            log.Debug(message);
        }

        public static void LogInfo(this ILog log, string message, object data = null)
        {
            log.Info(WithData(message, data));
        }

        public static void LogWarning(this ILog log, string message, object data = null)
        {
            log.Warn(WithData(message, data));
        }

        public static void LogError(this ILog log, Exception exception, string message = null, object data = null)
        {
            log.Error(WithData(message ?? exception?.Message, data), exception);
        }

        private static string WithData(string message, object data)
        {
            // The data's ToString follows one space, so "Logged in as" with "Desk 1" gives "Logged
            // in as Desk 1"; a null message with data gives the data after a leading space.
            return data == null ? message : message + " " + data;
        }
    }
}
