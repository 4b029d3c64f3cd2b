using System.Collections.ObjectModel;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Manager;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
	/// <summary>
	/// A collection of functions.
	/// </summary>
	/// <typeparam name="T">The type of functions.</typeparam>
	public class ItemDescriptors<T> : ObservableCollection<T> where T : ItemDescriptor
	{
        private global::System.Comparison<T> sorter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDescriptors{T}" /> class.
        /// </summary>
        public ItemDescriptors() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDescriptors{T}" /> class.
        /// </summary>
        /// <param name="sorter">The sorter to use when adding to the list.</param>
        public ItemDescriptors(global::System.Comparison<T> sorter)
            : this()
        {
            this.sorter = sorter;
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="descriptor">The item.</param>
        /// <returns>
        ///   The existing item with the same type name if there is one; otherwise, the added item.
        /// </returns>
        public T Add(T descriptor)
        {
            // Duplicates are detected by exact, case-sensitive full type name, while the string
            // indexer matches case-insensitively, so two names differing only in case can both be
            // added.
            T existing = this.FirstOrDefault(d => d.Type.FullName.Equals(descriptor.Type.FullName));
            if(existing != null) return existing;

            // The caller gets back the stored instance, which is the existing one when a match was
            // found, so callers should use the return value rather than their argument.
            AddToBaseAndSort(descriptor);
            return descriptor;
        }

        /// <summary>
        /// Gets the function with the specified full type name.
        /// </summary>
        /// <value>
        /// The full name of the type.
        /// </value>
        public T this[string fullTypeName]
        {
            // Returns null when no item matches; the comparison ignores case and culture.
            get { return this.FirstOrDefault(item => item.FullTypeName.Equals(fullTypeName, global::System.StringComparison.InvariantCultureIgnoreCase)); }
        }

        // This is a helper method to make sure that Add can only be called in one place.
        private void AddToBaseAndSort(T item)
        {
            // If we don't have a sorter, no need to check we can just add this to the end of the collection.
            if(sorter == null)
            {
                base.Add(item);
                return;
            }

            // Otherwise we need to find the first item in this collection that comes after this new
            // one.
            T first = this.FirstOrDefault(x => sorter(x, item) > 0);
            // No existing item sorts after the new one, so it belongs at the end; this also covers
            // the empty collection.
            if (first == null)
            {
                base.Add(item);
                return;
            }
            else
            {
                // Inserting before the first item that compares greater keeps the list ordered and
                // places an equal item after its equals, so insertion order among ties is kept.
                base.Insert(this.IndexOf(first), item);
            }
        }
	}
}
