using System;
using System.Linq;

namespace TelteRo
{
    /// <summary>
    /// Reads and builds command lines. A flag is a lone argument such as <c>/dev</c>; a value is
    /// written as <c>/name=value</c>. Names are compared without regard to case.
    /// </summary>
    public static class CmdHelper
    {
        private const char ValueSeparator = '=';

        public static bool HasFlag(string flag)
        {
            return HasFlag(Environment.GetCommandLineArgs().Skip(1).ToArray(), flag);
        }

        public static bool HasFlag(string[] args, string flag)
        {
            return args.Any(a => string.Equals(a, flag, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetValue(string name)
        {
            return GetValue(Environment.GetCommandLineArgs().Skip(1).ToArray(), name);
        }

        /// <summary>
        /// The value of the first <c>name=value</c> argument, or null when there is none.
        /// </summary>
        public static string GetValue(string[] args, string name)
        {
            return args.Where(a => IsValueOf(a, name))
                .Select(a => a.Substring(name.Length + 1))
                .FirstOrDefault();
        }

        /// <summary>
        /// Replaces every value of the name with the one given, or adds it at the end.
        /// </summary>
        public static string[] ReplaceOrAddValue(string[] args, string name, string value)
        {
            return RemoveValue(args, name).Concat(new[] { name + ValueSeparator + value }).ToArray();
        }

        public static string[] RemoveValue(string[] args, string name)
        {
            return args.Where(a => IsValueOf(a, name) == false).ToArray();
        }

        /// <summary>
        /// One command line, each argument quoted where it holds a space or a quote.
        /// </summary>
        public static string ToString(string[] args)
        {
            return string.Join(" ", args.Select(Quote));
        }

        private static bool IsValueOf(string arg, string name)
        {
            return arg != null
                && arg.Length > name.Length
                && arg[name.Length] == ValueSeparator
                && arg.StartsWith(name, StringComparison.OrdinalIgnoreCase);
        }

        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return arg;
            }

            return "\"" + arg.Replace("\"", "\\\"") + "\"";
        }
    }
}
