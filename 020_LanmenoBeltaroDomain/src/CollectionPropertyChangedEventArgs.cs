using System.Collections.Specialized;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Describes a change to the content of a collection property of a domain item.
    /// </summary>
    public class CollectionPropertyChangedEventArgs : PropertyChangedEventArgsBase
    {
        public CollectionPropertyChangedEventArgs(DomainItem owner, string propertyName, NotifyCollectionChangedEventArgs eventArgs)
            : base(owner, propertyName)
        {
            EventArgs = eventArgs;
        }

        /// <summary>
        /// The change the collection reported.
        /// </summary>
        public NotifyCollectionChangedEventArgs EventArgs { get; }
    }
}
