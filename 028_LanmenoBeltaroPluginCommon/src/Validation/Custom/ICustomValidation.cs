namespace Lanmeno.Beltaro.Plugin.Common.Validation.Custom
{
	/// <summary>
	/// Implemented by a designer that checks its design with rules of its own.
	/// </summary>
	public interface ICustomValidation
	{
		/// <summary>
		/// Checks the design and adds a result for each problem found.
		/// </summary>
		/// <param name="validations">Receives the validation results.</param>
		/// <param name="validationMethod">Checks a value that may be an expression.</param>
		void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod);
	}
}
