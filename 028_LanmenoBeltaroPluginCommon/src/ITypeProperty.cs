namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Represents a property of a type referenced by an <see cref="ITypeReference"/>.
	/// </summary>
	public interface ITypeProperty
	{
		/// <summary>
		/// Gets the unique id of the property within its type.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the type of the property.
		/// </summary>
		ITypeReference TypeReference { get; }

		/// <summary>
		/// Gets whether the property can be read, written or both.
		/// </summary>
		AccessType Access { get; }
	}
}
