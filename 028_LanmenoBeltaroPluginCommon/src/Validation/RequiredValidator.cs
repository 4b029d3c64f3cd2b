namespace Lanmeno.Beltaro.Plugin.Common.Validation
{
	/// <summary>
	/// Requires a property to have a value: neither null nor a blank string.
	/// </summary>
	public class RequiredValidator : Validator
	{
		/// <inheritdoc/>
		public override ValidationResult Validate(object value, string propertyName)
		{
			if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
			{
				return new ValidationResult(false, string.Format("{0} is required.", propertyName));
			}
			return ValidationResult.Valid;
		}
	}
}
