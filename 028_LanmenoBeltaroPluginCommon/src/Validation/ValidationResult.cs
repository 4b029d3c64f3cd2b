namespace Lanmeno.Beltaro.Plugin.Common.Validation
{
	/// <summary>
	/// The outcome of checking a property value with a <see cref="Validator"/>.
	/// </summary>
	public class ValidationResult
	{
		/// <summary>
		/// The outcome of a value that meets the rule.
		/// </summary>
		public static readonly ValidationResult Valid = new ValidationResult(true, null);

		/// <summary>
		/// Constructs a new <see cref="ValidationResult"/>.
		/// </summary>
		/// <param name="isValid">Whether the value meets the rule.</param>
		/// <param name="errorMessage">The message that tells why the value does not meet the rule.</param>
		public ValidationResult(bool isValid, string errorMessage)
		{
			IsValid = isValid;
			ErrorMessage = errorMessage;
		}

		/// <summary>
		/// Gets a value indicating whether the value meets the rule.
		/// </summary>
		public bool IsValid { get; private set; }

		/// <summary>
		/// Gets the message that tells why the value does not meet the rule.
		/// </summary>
		public string ErrorMessage { get; private set; }
	}
}
