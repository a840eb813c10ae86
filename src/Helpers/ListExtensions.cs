using System;
using System.Collections.Generic;

namespace Galbetro.Helpers
{
    /// <summary>
    /// Plain loops over lists, in place of LINQ, so the game allocates nothing per call.
    /// </summary>
    public static class ListExtensions
    {
        public static int QIndexOf<T>(this IList<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;

            for (var a = 0; a < list.Count; a++)
            {
                if (comparer.Equals(list[a], item))
                    return a;
            }

            return -1;
        }

        public static bool QContains<T>(this IList<T> list, T item)
        {
            return list.QIndexOf(item) >= 0;
        }

        /// <summary>
        /// Removes the first occurrence; false when there is none.
        /// </summary>
        public static bool QRemove<T>(this IList<T> list, T item)
        {
            var index = list.QIndexOf(item);

            if (index < 0)
                return false;

            list.RemoveAt(index);

            return true;
        }

        /// <summary>
        /// The first item, or the default when the list is empty.
        /// </summary>
        public static T QFirst<T>(this IList<T> list)
        {
            return list.Count > 0 ? list[0] : default(T);
        }

        public static T QLast<T>(this IList<T> list)
        {
            return list.Count > 0 ? list[list.Count - 1] : default(T);
        }

        public static T QFind<T>(this IList<T> list, Predicate<T> match)
        {
            for (var a = 0; a < list.Count; a++)
            {
                if (match(list[a]))
                    return list[a];
            }

            return default(T);
        }

        public static bool QAny<T>(this IList<T> list, Predicate<T> match)
        {
            for (var a = 0; a < list.Count; a++)
            {
                if (match(list[a]))
                    return true;
            }

            return false;
        }

        public static int QCount<T>(this IList<T> list, Predicate<T> match)
        {
            var count = 0;

            for (var a = 0; a < list.Count; a++)
            {
                if (match(list[a]))
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Fisher-Yates shuffle in place.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var a = list.Count - 1; a > 0; a--)
            {
                var b = UnityEngine.Random.Range(0, a + 1);
                var item = list[a];
                list[a] = list[b];
                list[b] = item;
            }
        }

        /// <summary>
        /// A random item other than except, unless the list holds nothing else; the default when
        /// the list is empty.
        /// </summary>
        public static T Random<T>(this IList<T> list, T except = default(T))
        {
            var comparer = EqualityComparer<T>.Default;
            var others = list.QCount(item => !comparer.Equals(item, except));

            if (others == 0)
                return list.QFirst();

            var pick = UnityEngine.Random.Range(0, others);

            for (var a = 0; a < list.Count; a++)
            {
                if (!comparer.Equals(list[a], except) && pick-- == 0)
                    return list[a];
            }

            return default(T);
        }
    }
}
