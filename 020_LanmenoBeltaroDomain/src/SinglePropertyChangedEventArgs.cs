namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Describes a property of a domain item being given a new value.
    /// </summary>
    public class SinglePropertyChangedEventArgs : PropertyChangedEventArgsBase
    {
        public SinglePropertyChangedEventArgs(DomainItem owner, string propertyName, object oldValue, object newValue)
            : base(owner, propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// The value of the property before the change.
        /// </summary>
        public object OldValue { get; }

        /// <summary>
        /// The value of the property after the change.
        /// </summary>
        public object NewValue { get; }
    }
}
