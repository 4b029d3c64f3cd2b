using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Plain holder for property data built by the context extensions; it does no validation and
    /// raises no events.
    /// </summary>
    sealed class PropertyData : IPropertyData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyData"/> class
        /// using the specified ID, type, value usage, and value.
        /// </summary>
        /// <param name="id">
        /// The ID of the property data.
        /// </param>
        /// <param name="typeReference">
        /// The type reference.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the property data.
        /// </param>
        public PropertyData(string id, ITypeReference typeReference, ValueUseOption valueUsage, object value)
        {
            Id = id;
            TypeReference = typeReference;
            ValueUsage = valueUsage;
            // Unlike DesignerProperty, an expression may be stored here regardless of value usage.
            Value = value;
        }

        /// <summary>
        /// Gets the ID of the property.
        /// </summary>
        /// <value>
        /// The ID of the property.
        /// </value>
        public string Id { get; }

        /// <summary>
        /// Gets or sets the type reference of the property.
        /// </summary>
        public ITypeReference TypeReference { get; set; }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets the property's value usage.
        /// </summary>
        /// <remarks>
        /// This indicates to the host Designer application how the property's value
        /// can be used. This can be set to <see cref="ValueUseOption.Static"/> if
        /// the property can only have a static value, or
        /// <see cref="ValueUseOption.Dynamic"/> if the property can also
        /// use a dynamic expression.
        /// </remarks>
        public ValueUseOption ValueUsage { get; }
    }
}
