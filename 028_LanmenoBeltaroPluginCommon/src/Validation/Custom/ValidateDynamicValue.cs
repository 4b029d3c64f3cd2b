namespace Lanmeno.Beltaro.Plugin.Common.Validation.Custom
{
	/// <summary>
	/// Checks a property value that may be an expression.
	/// </summary>
	/// <param name="value">The value to check.</param>
	/// <param name="validationMessage">Receives the reason the value is not valid.</param>
	/// <returns>True if the value is valid.</returns>
	public delegate bool ValidateDynamicValue(object value, out string validationMessage);
}
