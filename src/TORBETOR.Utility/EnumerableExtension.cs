using System.Collections.Generic;
using System.Linq;

namespace TORBETOR.Utility
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Same items in the same order; two nulls are equal, a null and a list are not.
        /// </summary>
        public static bool DeepEquals<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }

            return first.SequenceEqual(second);
        }
    }
}
