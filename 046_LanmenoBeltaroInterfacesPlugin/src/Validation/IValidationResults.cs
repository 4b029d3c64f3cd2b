using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Validation
{
    /// <summary>
    /// Collects the validation messages of a designer.
    /// </summary>
    public interface IValidationResults
    {
        void AddValidationResult(IDesignerProperty property, string validationMessage, ValidationType validationType);
    }
}
