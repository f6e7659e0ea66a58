using System;
using log4net;

namespace Calmezo
{
    // PLACEHOLDER (issue 5)
    public class LogMessage
    {
        public LogMessage(string key, string message)
        {
        }
    }

    public static class ExceptionExtensions
    {
        public static T Fingerprint<T>(this T exception, string key) where T : Exception => throw new NotImplementedException();

        public static T Warning<T>(this T exception) where T : Exception => throw new NotImplementedException();

        public static void Exception(this ILog log, Exception exception) => throw new NotImplementedException();
    }
}
