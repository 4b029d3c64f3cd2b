namespace Lanmeno.Beltaro.Plugin.Common.Validation
{
	/// <summary>
	/// Base class for a rule that the value of a property must meet.
	/// </summary>
	public abstract class Validator
	{
		/// <summary>
		/// Checks the given value of a property.
		/// </summary>
		/// <param name="value">The value of the property.</param>
		/// <param name="propertyName">The name of the property, for use in the error message.</param>
		/// <returns>The outcome of the check.</returns>
		public abstract ValidationResult Validate(object value, string propertyName);
	}
}
