namespace Lanmeno.Beltaro.Plugin.Common.Validation.Custom
{
	/// <summary>
	/// The severity of a custom validation result.
	/// </summary>
	public enum CustomValidationType
	{
		/// <summary>
		/// The design cannot be used until this is corrected.
		/// </summary>
		Error,

		/// <summary>
		/// The design can be used, but probably not as intended.
		/// </summary>
		Warning,

		/// <summary>
		/// Information only.
		/// </summary>
		Information
	}
}
