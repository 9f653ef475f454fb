using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Collections.ObjectModel
{
    /// <summary>
    /// Adds items one at a time, so an ObservableCollection raises a change event for each item.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds a sequence of items to the collection.
        /// </summary>
        /// <typeparam name="T">The type of items within the collection.</typeparam>
        /// <param name="collection">The target collection.</param>
        /// <param name="items">The sequence of items to add.</param>
        /// <returns>The collection.</returns>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            // Both arguments are checked before anything is added, so a null argument leaves the
            // collection unchanged.
            if (collection == null)
                throw new ArgumentNullException("collection");

            if (items == null)
                throw new ArgumentNullException("items");
            // An empty sequence adds nothing, and duplicates are added as they come.
            foreach (T item in items)
                collection.Add(item);

            // Returns the same instance so calls can be chained.
            return collection;
        }
    }
}
