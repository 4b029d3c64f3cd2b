namespace Lanmeno.Beltaro.TypeImport.Interfaces;

/// <summary>
/// Represents the imported data types
/// </summary>
public enum DataType
{
    /// <summary>
    /// The JSON Schema data type
    /// </summary>
    JsonSchema = 1,

    /// <summary>
    /// The JSON Data data type
    /// </summary>
    JsonData,

    /// <summary>
    /// The XML data type
    /// </summary>
    Xml,

    /// <summary>
    /// The XSD data type
    /// </summary>
    Xsd,

    /// <summary>
    /// The imported data was not supported
    /// </summary>
    NotSupported
}
