namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Persistable by saved data for a property of a non-standard function.
	/// </summary>
	internal class PropertyData : IPropertyData
	{
		/// <summary>
		/// Gets the unique id (key) of the property.
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Gets the display name of the property.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the type reference for the property.
		/// </summary>
		public ITypeReference TypeReference { get; set; }

		/// <summary>
		/// Gets the value of the property.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Gets a value indicating whether the property should be visible within the function UI.
		/// </summary>
		public bool IsVisible { get; set; }

		/// <summary>
		/// Gets a value describing how to use this property in scratchpad expressions.
		/// </summary>
		public ValueUseOption ValueUsage { get; private set; }

		/// <summary>
		/// Gets the value of the property in a type-safe way. If the type does not match then the default
		/// value will be returned.
		/// </summary>
		/// <typeparam name="T">The .NET type to return.</typeparam>
		public T GetValue<T>()
		{
			// A null Value, or a Value of another type, yields default(T) rather than throwing.
			if (!(Value is T))
			{
				return default(T);
			}
			return (T)Value;
		}

		/// <summary>
		/// Explicit cast operator to convert a <see cref="Property"/> to <see cref="PropertyData"/>.
		/// </summary>
		/// <param name="property">The property to cast to <see cref="PropertyData"/>.</param>
		public static explicit operator PropertyData(Property property)
		{
			// Takes a snapshot of the property's current values, including Value, at the moment of
			// the cast.
			return new PropertyData
			{
				Id = property.Id,
				Name = property.Name,
				TypeReference = property.TypeReference,
				Value = property.Value,
				IsVisible = property.IsVisible,
				ValueUsage = property.ValueUsage
			};
		}
	}
}
