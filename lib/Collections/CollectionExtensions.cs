using System;
using System.Collections.Generic;
using System.Linq;

namespace TelteRo.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Removes every item that matches, taking the matches first so that the list is not
        /// changed while it is read. Returns how many were removed.
        /// </summary>
        public static int SafeRemove<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var matches = collection.Where(predicate).ToArray();
            return matches.Count(collection.Remove);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
