/*
 * Collects designer validation results, allowing one result per property Id. GetValidationResults
 * exposes the stored results.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.IxnoTo.Api.Validation
{
    /// <summary>
    /// Stores individual validation results.
    /// </summary>
    internal class ValidationResults : IValidationResults
    {
        readonly Dictionary<string, DesignerValidationResult> validations = new Dictionary<string, DesignerValidationResult>();

        public void AddValidationResult(IDesignerProperty property, string validationMessage, ValidationType validationType)
        {
            // Dictionary.Add throws if the same property gets a second result.
            validations.Add(property.Id, new DesignerValidationResult(property, validationMessage, validationType));
        }

        public IEnumerable<DesignerValidationResult> GetValidationResults()
        {
            // Returns the live value collection, not a snapshot.
            return validations.Values;
        }
    }
}
