namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Describes how the value of a property must be used.
	/// </summary>
	public enum ValueUseOption
	{
		/// <summary>
		/// The value is either a static value or an expression evaluated at run time.
		/// </summary>
		Dynamic,

		/// <summary>
		/// The value must be a static value; expressions cannot be assigned.
		/// </summary>
		StaticOnly,

		/// <summary>
		/// The value is set in the designer and passed to the generated code.
		/// </summary>
		Design,

		/// <summary>
		/// The value is used by the designer only and is never passed to the generated code.
		/// </summary>
		DesignOnly,

		/// <summary>
		/// The value is a constant, taken as it is: a text that looks like an expression is not parsed.
		/// </summary>
		Constant
	}
}
