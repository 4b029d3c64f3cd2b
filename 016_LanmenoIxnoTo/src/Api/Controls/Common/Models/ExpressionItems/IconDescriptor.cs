namespace Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems
{
	/// <summary>
	/// The kind of icon shown for an expression node.
	/// </summary>
	public enum IconDescriptor
	{
		/// <summary>
		/// A function
		/// </summary>
		Function,
		/// <summary>
		/// A type
		/// </summary>
		Type
	}
}
