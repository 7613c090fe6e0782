/*
 * Inserts into an already sorted list by a linear scan.
 */
using System.Collections.Generic;

namespace ObriTo
{
    public static class Helpers
    {
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            int i = 0;
            // Stops at the first element not less than the item, so inserting 3 into [1,3,5] puts
            // it at index 1, before the equal element.
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }
    }
}
