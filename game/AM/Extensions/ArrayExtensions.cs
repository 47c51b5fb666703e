#region

using System;

#endregion

namespace AM.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Index of the first element equal to the item, or -1 when there is none.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T item)
        {
            return Array.IndexOf(array, item);
        }
    }
}
