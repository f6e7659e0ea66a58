/*
 * General extension helpers for null-guarded calls, bool branching, string formatting and building
 * TimeSpans. The null tests compare a generic T with null, so for a non-nullable value type they
 * are always false and the func or action always runs.
 */
using System;
using System.Globalization;

namespace TelteRo
{
    public static class Extensions
    {
        /// <summary>
        /// The func's result on a defined value, else the default of the result.
        /// </summary>
        public static TResult IfDefined<T, TResult>(this T self, Func<T, TResult> func)
        {
            return self == null ? default(TResult) : func(self);
        }

        /// <summary>
        /// The func's result on a defined value, else the otherwise-func's result.
        /// </summary>
        public static TResult IfDefined<T, TResult>(this T self, Func<T, TResult> func, Func<TResult> otherwise)
        {
            return self == null ? otherwise() : func(self);
        }

        public static void IfDefined<T>(this T self, Action<T> action)
        {
            if (self != null)
            {
                action(self);
            }
        }

        public static TResult FromNotNull<T, TResult>(this T self, Func<T, TResult> func)
        {
            // Same as the one-func IfDefined: the default of TResult when the value is null.
            return self.IfDefined(func);
        }

        public static T As<T>(this object self)
            where T : class
        {
            return self as T;
        }

        public static bool IsNull<T>(this T self)
        {
            return self == null;
        }

        public static T Match<T>(this bool self, Func<bool, T> ifTrue, Func<bool, T> ifFalse)
        {
            // The chosen func gets the bool itself, so ifTrue always receives true and ifFalse
            // always receives false.
            return self ? ifTrue(self) : ifFalse(self);
        }

        public static void Match(this bool self, Action<bool> ifTrue, Action<bool> ifFalse)
        {
            if (self)
            {
                ifTrue(self);
            }
            else
            {
                ifFalse(self);
            }
        }

        public static bool IsEmptyOrWhitespace(this string self)
        {
            // True for null as well as for empty or whitespace-only text.
            return string.IsNullOrWhiteSpace(self);
        }

        public static string Trimed(this string self)
        {
            // Null stays null instead of throwing.
            return self?.Trim();
        }

        public static bool SafeEquals<T>(this T self, T other)
        {
            // Static object.Equals: two nulls are equal, one null is not, and otherwise
            // self.Equals(other) decides, with value types boxed first.
            return Equals(self, other);
        }

        public static string ToInvariantFormat(this string format, params object[] args)
        {
            // Formats numbers and dates the same on every machine: "{0:N1}" with 1234.5 gives
            // "1,234.5".
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string ToCurrentUIFormat(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentUICulture, format, args);
        }

        public static TimeSpan Seconds(this int self)
        {
            // For example, 90.Seconds() gives a TimeSpan of 1 minute 30 seconds.
            return TimeSpan.FromSeconds(self);
        }

        public static TimeSpan Milliseconds(this int self)
        {
            return TimeSpan.FromMilliseconds(self);
        }
    }
}
