namespace Lanmeno.Beltaro.Domain.Helpers
{
    /// <summary>
    /// The type of data being evaluated.
    /// </summary>
    public enum Data
    {
        /// <summary>
        /// The data is JSON schema.
        /// </summary>
        JsonSchema = 1,
        /// <summary>
        /// The data is JSON data.
        /// </summary>
        JsonData = 2,
        /// <summary>
        /// The data is XML.
        /// </summary>
        Xml = 3,
        /// <summary>
        /// The data is XSD.
        /// </summary>
        /// This should never be selected for data evaluation, but is used internally in rule validation
        Xsd = 4,
        /// <summary>
        /// Data not supported by the editor.
        /// </summary>
        NotSupported = 5
    }
}
