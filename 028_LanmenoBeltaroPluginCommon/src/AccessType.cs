namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Describes whether a type property can be read, written or both.
	/// </summary>
	public enum AccessType
	{
		/// <summary>
		/// The property can be read and written.
		/// </summary>
		ReadWrite,

		/// <summary>
		/// The property can only be read.
		/// </summary>
		Read,

		/// <summary>
		/// The property can only be written.
		/// </summary>
		Write
	}
}
