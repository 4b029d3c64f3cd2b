namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The names of the resources that expressions refer to, as they are written in an
    /// expression, e.g. "$.Settings.Url".
    /// </summary>
    public static class ResourceIds
    {
        /// <summary>
        /// The solution settings.
        /// </summary>
        public const string Settings = "$.Settings";

        /// <summary>
        /// The parameters of the enclosing process.
        /// </summary>
        public const string Parameters = "$.Parameters";

        /// <summary>
        /// The Beltaro system variables.
        /// </summary>
        public const string System = "$.System";
    }
}
