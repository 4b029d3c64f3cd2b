using System;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A code item.
    /// </summary>
    internal abstract class CodeItem
    {
        protected readonly Domain.DomainItem domainItem;

        /// <summary>
        /// Instantiates a new <see cref="CodeItem"/>.
        /// </summary>
        /// <param name="domainItem">The domain item.</param>
        public CodeItem(Domain.DomainItem domainItem)
        {
            // Every code item wraps a non-null domain item; Id, Name and FullName read from it
            // with no null checks.
            this.domainItem = domainItem ?? throw new ArgumentNullException(nameof(domainItem));
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public string Id => domainItem.Id;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => domainItem.Name;

        /// <summary>
        /// Gets the full name.
        /// </summary>
        public string FullName => domainItem.FullName;
    }
}
