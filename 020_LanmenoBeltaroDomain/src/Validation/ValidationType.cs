namespace Lanmeno.Beltaro.Domain.Validation
{
    /// <summary>
    /// How important is the validation issue.
    /// </summary>
    public enum ValidationType
    {
        /// <summary>
        /// The issue is an error that will stop the project from compiling.
        /// </summary>
        Error,
        /// <summary>
        /// The issue is a warning that will not stop the project from compiling.
        /// </summary>
        Warning,
        /// <summary>
        /// The issue is informational and will not stop the project from compiling.
        /// </summary>
        Information
    }
}
