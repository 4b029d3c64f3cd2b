namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Describes a change to a property of a domain item: either a new value
    /// (<see cref="SinglePropertyChangedEventArgs"/>) or a change to a collection
    /// (<see cref="CollectionPropertyChangedEventArgs"/>).
    /// </summary>
    public abstract class PropertyChangedEventArgsBase
    {
        protected PropertyChangedEventArgsBase(DomainItem owner, string propertyName)
        {
            Owner = owner;
            PropertyName = propertyName;
        }

        /// <summary>
        /// The item whose property changed.
        /// </summary>
        public DomainItem Owner { get; }

        /// <summary>
        /// The name of the property that changed.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Whether the property was given a new value.
        /// </summary>
        public bool IsSingleProperty => this is SinglePropertyChangedEventArgs;

        /// <summary>
        /// Whether the property is a collection whose content changed.
        /// </summary>
        public bool IsCollectionProperty => this is CollectionPropertyChangedEventArgs;

        public SinglePropertyChangedEventArgs AsSinglePropertyChangedEventArgs()
        {
            return (SinglePropertyChangedEventArgs)this;
        }

        public CollectionPropertyChangedEventArgs AsCollectionPropertyChangedEventArgs()
        {
            return (CollectionPropertyChangedEventArgs)this;
        }
    }
}
