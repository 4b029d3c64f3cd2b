namespace Lanmeno.Beltaro.Plugin.Common.Validation.Custom
{
	/// <summary>
	/// One result of a custom validation.
	/// </summary>
	public class CustomValidationResult
	{
		/// <summary>
		/// Constructs a new <see cref="CustomValidationResult"/>.
		/// </summary>
		/// <param name="propertyName">The name of the property the result is about.</param>
		/// <param name="message">The message to show.</param>
		/// <param name="validationType">The severity of the result.</param>
		public CustomValidationResult(string propertyName, string message, CustomValidationType validationType)
		{
			PropertyName = propertyName;
			Message = message;
			ValidationType = validationType;
		}

		/// <summary>
		/// Gets the name of the property the result is about.
		/// </summary>
		public string PropertyName { get; private set; }

		/// <summary>
		/// Gets the message to show.
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Gets the severity of the result.
		/// </summary>
		public CustomValidationType ValidationType { get; private set; }
	}
}
