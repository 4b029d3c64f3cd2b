using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Provides an editable property for a designer component.
    /// </summary>
    public sealed class DesignerProperty : IDesignerProperty
    {
        ITypeReference typeReference;
        object value;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerProperty"/> class
        /// using the specified ID, value usage, and default value.
        /// </summary>
        public DesignerProperty(string id, ITypeReference typeReference, ValueUseOption valueUsage, object defaultValue)
        {
            // Ensure the ID is not null or an empty string.
            if (string.IsNullOrWhiteSpace(id))
            {
                // Whitespace-only IDs are rejected too, since the ID is the collection key and the
                // default display name.
                throw new ArgumentNullException(nameof(id));
            }

            // The display name starts equal to the ID and can be changed later; the ID itself
            // never changes after construction.
            DisplayName = Id = id;
            ValueUsage = valueUsage;

            // Create the validations list.
            Validations = new List<IValidator>();

            // Set properties to defaults supplied.
            this.typeReference = typeReference;
            // The default value bypasses the Value setter, so no events fire and the
            // static-versus-expression check is not applied to it.
            value = defaultValue;

            // Order starts at -1, meaning no explicit display order has been set.
            Order = -1;
        }

        // Allow callers to see property changing events.
        /// <summary>
        /// Occurs when the property's type is changed.
        /// </summary>
        public event EventHandler TypeChanged;

        /// <summary>
        /// Occurs when the property's value is changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Occurs when the property is about to be updated.
        /// </summary>
        public event EventHandler ItemChanging;

        /// <summary>
        /// Gets the ID of the property.
        /// </summary>
        public string Id { get; }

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

        /// <summary>
        /// Gets or sets the type reference of the property.
        /// </summary>
        public ITypeReference TypeReference
        {
            get { return typeReference; }
            set
            {
                // Assigning an equal reference is ignored, so no events fire for a no-op.
                if (!object.Equals(typeReference, value))
                {
                    // ItemChanging fires before the field changes, letting listeners hook
                    // TypeChanged in time for this same change.
                    ItemChanging?.Invoke(this, EventArgs.Empty);
                    typeReference = value;
                    TypeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        /// <remarks>
        /// If the <see cref="ValueUsage"/> property of a
        /// <see cref="IDesignerProperty"/> is set to
        /// <see cref="ValueUseOption.Static"/>, and a caller attempts to assign an
        /// instance of <see cref="IExpression"/> as the value, then a simple
        /// <see cref="Exception"/> will be thrown indicating that this is not
        /// possible.
        /// </remarks>
        public object Value
        {
            get { return value; }
            set
            {
                // The static check runs before the equality test, so assigning an expression to a
                // static property throws even if it equals the current value.
                if (ValueUsage == ValueUseOption.Static && value is IExpression)
                    throw new Exception($"Cannot assign an expression value to a static property.");

                if (!object.Equals(this.value, value))
                {
                    // Same ordering as TypeReference: ItemChanging first, then the field, then
                    // ValueChanged.
                    ItemChanging?.Invoke(this, EventArgs.Empty);
                    this.value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the validators for the property.
        /// </summary>
        public IList<IValidator> Validations { get; }

        /// <summary>
        /// Gets or sets the property's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the property's display order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the property's category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets an <see cref="IPropertyEditor">editor</see> for the property.
        /// </summary>
        /// <value>
        /// An editor for the property.
        /// </value>
        public IPropertyEditor Editor { get; set; }

        /// <summary>
        /// Gets or sets the property's display name.
        /// </summary>
        /// <remarks>
        /// By default, this is the same as <see cref="Id"/>.
        /// </remarks>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the validators for the property
        /// </summary>
        IReadOnlyList<IValidator> IDesignerProperty.Validations => Validations.ToImmutableArray();

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            if (Value != null)
            {
                // A null value renders as an empty string rather than null.
                return Value.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
