namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;

    /// <summary>
    /// XML helpers.
    /// </summary>
    public static class XmlHelpers
    {
        /// <summary>
        /// Determines if the given string is well formed XML.
        /// </summary>
        /// <param name="value">The XML content</param>
        /// <returns>True if well formed, otherwise false</returns>
        public static bool IsValidXml(string value)
        {
            value = (value ?? string.Empty).Trim();
            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                try
                {
                    (new XmlDocument() { XmlResolver = null }).LoadXml(value);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the given string is valid XML Schema.
        /// </summary>
        /// <param name="value">The XML Schema content</param>
        /// <returns>True if the XML is valid as a schema, otherwise false</returns>
        public static bool IsValidXmlSchema(string value)
        {
            value = (value ?? string.Empty).Trim();
            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                try
                {
                    var isWellFormed = true;
                    using (var stringReader = new StringReader(value))
                    using (var reader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
                        XmlSchema.Read(reader, (sender, args) => isWellFormed = false);
                    return isWellFormed;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }
    }
}
