/*
 * Checks text for well-formed XML and for a readable XML schema. Both methods treat null as empty,
 * trim the text, and reject text not wrapped in angle brackets without parsing it. Any exception
 * during parsing becomes false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    public static class XmlHelpers
    {
        public static bool IsValidXml(string value)
        {
            value = (value ?? string.Empty).Trim();
            bool returnValue;

            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                try
                {
                    // LoadXml throws on malformed text, and the catch below turns that into false.
                    new XmlDocument().LoadXml(value);
                    returnValue = true;
                }
                catch
                {
                    returnValue = false;
                }
            }
            else
            {
                return false;
            }

            return returnValue;
        }

        public static bool IsValidXmlSchema(string value)
        {
            value = (value ?? string.Empty).Trim();
            bool returnValue;

            if (value.StartsWith("<") && value.EndsWith(">"))
            {
                try
                {
                    // Stays true unless the callback below fires.
                    bool isWellFormed = true;

                    using (var stringReader = new StringReader(value))
                    {
                        // Passing a callback makes XmlSchema.Read report schema problems to it
                        // rather than only throwing, so those schemas also give false.
                        XmlSchema.Read(stringReader, (sender, args) => { isWellFormed = false; });
                    }

                    returnValue = isWellFormed;
                }
                catch
                {
                    returnValue = false;
                }
            }
            else
            {
                return false;
            }

            return returnValue;
        }
    }
}
