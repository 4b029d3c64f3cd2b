namespace Lanmeno.Wpf.PropertyGrid.PropertyEditing
{
    /// <summary>
    /// One property of the object shown in the property grid: its names and its value.
    /// </summary>
    public abstract class PropertyEntry
    {
        /// <summary>
        /// The name of the property on the object.
        /// </summary>
        public abstract string PropertyName { get; }

        /// <summary>
        /// The name shown in the grid.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// The value of the property.
        /// </summary>
        public abstract PropertyItemValue PropertyValue { get; }
    }
}
