namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// Base class for a plugin type: a function that designs and generates values of the type it provides.
	/// </summary>
	public abstract class TypeProvider : FunctionProvider
	{
		/// <summary>
		/// Creates a reference to the type this provider provides.
		/// </summary>
		public abstract ITypeReference CreateTypeReference();
	}
}
