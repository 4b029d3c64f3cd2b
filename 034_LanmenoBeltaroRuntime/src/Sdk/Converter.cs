namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Contains helper methods to convert between the different data types that are supported in Beltaro.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// Converts the value of rightType to left runtime type.
        /// </summary>
        /// <typeparam name="T">The type that will be returned.</typeparam>
        /// <param name="right">The runtime value that will be converted to TL type.</param>
        public static T ConvertTo<T>(object right)
        {
            // Starts from default(T), so reference types start from null and are created or
            // replaced by Assign.
            T left = default(T);
            Assignment.Assign(left, val => { left = val; }, right);
            return left;
        }

        /// <summary>
        /// Converts the specified value to Json.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        public static string ConvertToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Converts the specified value to XML.
        /// </summary>
        /// <param name="value">The value to be converted.</param>
        public static string ConvertToXml(object value)
        {
            // Null produces an empty string rather than an empty element.
            if (value == null) return string.Empty;
            if (value.GetType().IsPrimitive || value is string)
            {
                return value.ToString();
            }
            var serializer = new XmlSerializer(value.GetType());
            StringBuilder output = new StringBuilder();
            // The type must be usable by XmlSerializer: public, with a parameterless constructor.
            serializer.Serialize(new StringWriter(output), value);
            using (var stringReader = new StringReader(output.ToString()))
            using (XmlReader xmlReader = XmlReader.Create(stringReader))
            {
                // Skips the declaration and whitespace to reach the root element; ReadInnerXml
                // then returns only its children, dropping the root tag.
                while (string.IsNullOrWhiteSpace(xmlReader.Name) || xmlReader.Name == "xml")
                {
                    xmlReader.Read();
                }
                return $"{xmlReader.ReadInnerXml()}";
            }
        }
    }
}
