namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides information about the context in which a function or service is used when its references change.
	/// </summary>
	public interface IReferenceContext
	{
		/// <summary>
		/// Gets the type of the given value; for an expression, the type of its result.
		/// </summary>
		/// <param name="value">The value whose type is wanted.</param>
		/// <returns>The type reference, or null if it cannot be worked out.</returns>
		ITypeReference GetTypeReference(object value);
	}
}
