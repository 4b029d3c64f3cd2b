using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.Validation;

namespace Lanmeno.Beltaro.Plugin.Common
{
    /// <summary>
    /// A property of a component.
    /// </summary>
    public class Property : IPropertyData
    {
        /// <summary>
        /// Editors are matched against this interface by its full-name prefix, so the check works
        /// without a reference to that interface's type.
        /// </summary>
        private const string IPropertyEditorInterfaceTypeName = "Lanmeno.Beltaro.Plugin.UI.Editors.IPropertyEditor";

        Type editor;
        ITypeReference typeReference;
        object value;

        /// <summary>
        /// Creates an individual instance of the <see cref="Property"/> class.
        /// </summary>
        /// <param name="id">The ID of the property.</param>
        /// <param name="name">The name of the property used to access it from Ixnoto code.</param>
        /// <param name="typeReference">The type of the property.</param>
        /// <param name="valueUsage">Describes how the property value must be used.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        public Property(string id, string name, ITypeReference typeReference, ValueUseOption valueUsage, object defaultValue)
        {
            // Name is required and trimmed, but Id is stored as given.
            if (string.IsNullOrWhiteSpace(name)) { throw new Exception("Name cannot be null or empty."); }
            Id = id;
            Name = name.Trim();
            IsVisible = true;
            ValueUsage = valueUsage;
            Validations = new List<Validator>();
            this.typeReference = typeReference;
            // The default goes straight to the field, so the StaticOnly expression check and the
            // change events in the Value setter do not apply to it.
            value = defaultValue;
            // Order starts at -1, and IsVisible starts true.
            Order = -1;
        }

        /// <summary>
        /// Creates an individual instance of the <see cref="Property"/> class.
        /// </summary>
        /// <param name="name">The name of the property used to access it from Ixnoto code.</param>
        /// <param name="typeReference">The type of the property.</param>
        /// <param name="valueUsage">Describes how the property value must be used.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        public Property(string name, ITypeReference typeReference, ValueUseOption valueUsage, object defaultValue) : this(name, name, typeReference, valueUsage, defaultValue) { }

        /// <summary>
        /// Creates an individual instance of the <see cref="Property"/> class.
        /// </summary>
        /// <param name="name">The name of the property used to access it from Ixnoto code.</param>
        /// <param name="type">The type of the property.</param>
        /// <param name="valueUsage">Describes how the property value must be used.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        public Property(string name, Type type, ValueUseOption valueUsage, object defaultValue) : this(name, name, Types.TypeReference.Create(type), valueUsage, defaultValue) { }

        /// <summary>
        /// Creates an individual instance of the <see cref="Property"/> class.
        /// </summary>
        /// <param name="id">The ID of the property.</param>
        /// <param name="name">The name of the property used to access it from Ixnoto code.</param>
        /// <param name="type">The type of the property.</param>
        /// <param name="valueUsage">Describes how the property value must be used.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        public Property(string id, string name, Type type, ValueUseOption valueUsage, object defaultValue) : this(id, name, Types.TypeReference.Create(type), valueUsage, defaultValue) { }

        /// <summary>
        /// Creates an individual instance of the <see cref="Property"/> class, based on the specified property data.
        /// </summary>
        /// <param name="data">The property data to base this property on.</param>
        public Property(IPropertyData data) : this(data.Id, data.Name, data.TypeReference, data.ValueUsage, data.Value)
        {
            // The chained constructor sets IsVisible to true, so the copied flag is applied
            // afterwards. Only IsVisible is copied beyond the constructor arguments.
            this.IsVisible = data.IsVisible;
        }

        /// <inheritdoc/>
        public string Id { get; private set; }

        /// <inheritdoc/>
        public string Name { get; private set; }

        /// <inheritdoc/>
        public bool IsVisible { get; set; }

        /// <inheritdoc/>
        public ValueUseOption ValueUsage { get; private set; }

        /// <inheritdoc/>
        public ITypeReference TypeReference
        {
            get
            {
                return typeReference;
            }

            set
            {
                // ItemChanging is raised before the field changes and TypeChanged after it.
                // PropertyCollection relies on this pair to raise ItemChanged once per change.
                if (typeReference != value)
                {
                    ItemChanging?.Invoke(this, EventArgs.Empty);
                    typeReference = value;
                    TypeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the validations for this property.
        /// </summary>
        public List<Validator> Validations { get; private set; }

        /// <summary>
        /// Gets or sets the description of the property.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the order for this property.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the property category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the custom editor to use for editing this property.
        /// </summary>
        public Type Editor
        {
            get { return editor; }
            set
            {
                // The editor is validated before it is stored, so a rejected type keeps the
                // previous editor. Null clears the editor without any checks.
                ValidateEditor(value);
                editor = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }

            set
            {
                // This check runs before the equality test, so an expression is rejected on a
                // StaticOnly property even when it is the instance already held.
                if (ValueUsage == ValueUseOption.StaticOnly && value is IExpression) { throw new Exception("Cannot assign an expression value to a static property."); }
                // This is reference comparison on object. Assigning 5 when the property holds a
                // boxed 5 still counts as a change, because the two boxes are different objects.
                if (this.value != value)
                {
                    ItemChanging?.Invoke(this, EventArgs.Empty);
                    this.value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Occurs when the type of the property changes.
        /// </summary>
        public event EventHandler TypeChanged;

        /// <summary>
        /// Occurs when the value of the property changes.
        /// </summary>
        public event EventHandler ValueChanged;

        internal event EventHandler ItemChanging;

        /// <inheritdoc/>
        public override string ToString()
        {
            // A null value gives an empty string rather than null.
            return Value != null ? Value.ToString() : string.Empty;
        }

        /// <summary>
        /// Attempts to retrieve the value of the property as the specified type.
        /// </summary>
        /// <typeparam name="T">The type of value to retrieve from the use value.</typeparam>
        /// <returns>The value of the use value cast to the specified type, or default(T) if is not of this type.</returns>
        public T GetValue<T>()
        {
            // A null value, or a value of another type, yields default(T). For example, a boxed
            // int 5 read with GetValue<long>() returns 0, because unboxing needs the exact type.
            return this.value is T ? (T)this.Value : default(T);
        }

        private void ValidateEditor(Type editorType)
        {
            if (editorType is null) { return; }

            // GetInterfaces also returns inherited interfaces, so implementing the interface
            // through a base class or a derived interface is enough.
            if (!editorType.GetInterfaces().Any(i => i.FullName.StartsWith(IPropertyEditorInterfaceTypeName)))
            {
                throw new Exception($"Editor type [{editorType.Name}] must implement interface [{IPropertyEditorInterfaceTypeName}].");
            }

            // A public parameterless instance constructor is required. A non-public one is not
            // found by this lookup.
            if (editorType.GetConstructor(new Type[0]) is null)
            {
                throw new Exception($"Editor type [{editorType.Name}] must have a default constructor.");
            }
        }
    }
}
