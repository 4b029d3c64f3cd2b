namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides context information about a function or service and its document while it is being designed in Beltaro.
	/// </summary>
	public interface IDesignerContext
	{
		/// <summary>
		/// Gets the type of the given value; for an expression, the type of its result.
		/// </summary>
		/// <param name="value">The value whose type is wanted.</param>
		/// <returns>The type reference, or null if the value is null.</returns>
		ITypeReference GetTypeReference(object value);
	}
}
