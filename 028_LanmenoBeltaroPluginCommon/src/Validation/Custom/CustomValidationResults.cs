using System.Collections.Generic;

namespace Lanmeno.Beltaro.Plugin.Common.Validation.Custom
{
	/// <summary>
	/// Collects the results of a custom validation.
	/// </summary>
	public class CustomValidationResults
	{
		private readonly List<CustomValidationResult> results = new List<CustomValidationResult>();

		/// <summary>
		/// Adds a validation result.
		/// </summary>
		/// <param name="propertyName">The name of the property the result is about.</param>
		/// <param name="message">The message to show.</param>
		/// <param name="validationType">The severity of the result.</param>
		public void AddValidationResult(string propertyName, string message, CustomValidationType validationType)
		{
			results.Add(new CustomValidationResult(propertyName, message, validationType));
		}

		/// <summary>
		/// Gets the results added so far, in the order they were added.
		/// </summary>
		public IEnumerable<CustomValidationResult> GetValidationResults()
		{
			return results.AsReadOnly();
		}
	}
}
