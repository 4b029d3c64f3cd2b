namespace Lanmeno.Beltaro.Interfaces.Plugin.Validation
{
    /// <summary>
    /// How important a validation issue is. Records are sorted by this value, so errors come first.
    /// </summary>
    public enum ValidationType
    {
        /// <summary>
        /// The issue stops the solution from compiling.
        /// </summary>
        Error,

        /// <summary>
        /// The issue does not stop the solution from compiling.
        /// </summary>
        Warning,

        /// <summary>
        /// The issue is informational only.
        /// </summary>
        Information,

        /// <summary>
        /// There is no issue.
        /// </summary>
        OK
    }
}
