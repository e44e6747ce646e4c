using System.Collections.Generic;

namespace VallaZa.MSCRM2011.General.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the item unless it is null.
        /// </summary>
        public static void AddNotNull<T>(this ICollection<T> collection, T item)
        {
            if (item != null)
            {
                collection.Add(item);
            }
        }
    }
}
