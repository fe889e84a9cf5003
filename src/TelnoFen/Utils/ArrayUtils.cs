using System.Collections.Generic;

namespace TelnoFen.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// The items' texts joined by the separator, e.g. a dictionary as "[id, 1], [name, Realm]".
        /// </summary>
        public static string ArrayToString<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }
    }
}
