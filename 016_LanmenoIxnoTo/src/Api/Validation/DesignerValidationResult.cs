/*
 * Immutable record of one validation outcome for a designer property: the property, its message
 * and its severity, as stored by ValidationResults.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Validation;

namespace Lanmeno.IxnoTo.Api.Validation
{
    /// <summary>
    /// Represents a single validation result.
    /// </summary>
    internal class DesignerValidationResult
    {
        internal DesignerValidationResult(IDesignerProperty property, string message, ValidationType type)
        {
            Property = property;
            Message = message;
            ValidationType = type;
        }

        public IDesignerProperty Property { get; }

        public string Message { get; }

        public ValidationType ValidationType { get; }
    }
}
