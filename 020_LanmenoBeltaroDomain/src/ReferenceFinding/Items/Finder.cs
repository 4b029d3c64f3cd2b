/*
 * Base class for per-item finders. FindReferences creates a new result list, lets the subclass
 * fill it through the protected overload, and returns it, so each call starts empty.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Domain.ReferenceFinding.Items
{
    internal abstract class Finder<T> : IFinder
        where T : DomainItem
    {
        public T Item { get; }

        protected Finder(T item)
        {
            Item = item;
        }

        public List<ReferenceFindingResult> FindReferences()
        {
            var results = new List<ReferenceFindingResult>();
            FindReferences(results);
            return results;
        }

        protected abstract void FindReferences(List<ReferenceFindingResult> results);
    }
}
