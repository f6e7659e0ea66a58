using System;
using System.Collections.Generic;
using System.Linq;

namespace TelteRo.Linq
{
    /// <summary>
    /// Sequence helpers; a null sequence counts as empty.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> ExceptNulls<T>(this IEnumerable<T> source)
        {
            return (source ?? Enumerable.Empty<T>()).Where(x => x != null);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || source.Any() == false;
        }

        public static bool NonEmpty<T>(this IEnumerable<T> source)
        {
            return source.IsEmpty() == false;
        }

        public static bool IsMultiple<T>(this IEnumerable<T> source)
        {
            return source != null && source.Skip(1).Any();
        }

        /// <summary>
        /// Runs the action on each item as the result is enumerated, not before.
        /// </summary>
        public static IEnumerable<T> Each<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
                yield return item;
            }
        }

        /// <summary>
        /// Enumerates the sequence to its end.
        /// </summary>
        public static void Go<T>(this IEnumerable<T> source)
        {
            foreach (var unused in source)
            {
            }
        }
    }
}
