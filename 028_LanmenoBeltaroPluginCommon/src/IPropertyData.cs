namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// The saved data of a property of a non-standard function or service.
	/// </summary>
	public interface IPropertyData
	{
		/// <summary>
		/// Gets the unique id (key) of the property.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the display name of the property.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets or sets the type reference for the property.
		/// </summary>
		ITypeReference TypeReference { get; set; }

		/// <summary>
		/// Gets the value of the property.
		/// </summary>
		object Value { get; }

		/// <summary>
		/// Gets a value indicating whether the property should be visible within the function UI.
		/// </summary>
		bool IsVisible { get; }

		/// <summary>
		/// Gets a value describing how to use this property in scratchpad expressions.
		/// </summary>
		ValueUseOption ValueUsage { get; }

		/// <summary>
		/// Gets the value of the property as the given type, or the default value if it is not of that type.
		/// </summary>
		/// <typeparam name="T">The .NET type to return.</typeparam>
		T GetValue<T>();
	}
}
