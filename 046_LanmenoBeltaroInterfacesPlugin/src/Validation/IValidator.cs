namespace Lanmeno.Beltaro.Interfaces.Plugin.Validation
{
    /// <summary>
    /// Validates the value of a property. A null ValidationType in the result means the value is valid.
    /// </summary>
    public interface IValidator
    {
        (ValidationType? ValidationType, string ErrorMessage) Validate(object value, string propertyName);
    }
}
