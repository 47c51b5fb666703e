#region

using System.Collections.Generic;

#endregion

namespace AM.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Inserts the item where it keeps an ascending list sorted; an item already in the list
        /// is not added again.
        /// </summary>
        public static void SortedUniqueAdd<T>(this List<T> list, T item)
        {
            int index = list.BinarySearch(item);
            if (index < 0)
                list.Insert(~index, item);
        }
    }
}
