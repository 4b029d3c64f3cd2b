/*
 * Chooses an importer by testing the data in order: XML Schema, XML, JSON Schema, plain JSON. It
 * falls back to InvalidTypeImporter for null or unrecognised data.
 */
using System;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    public sealed class TypeImporterFactory : ITypeImporterFactory
    {
        public ITypeImporter Create(string? desiredName, string? data, Func<string, bool, string> getUniqueName)
        {
            if (data == null)
                return new InvalidTypeImporter();

            // Each schema format is tested before the general format its documents also satisfy,
            // so an XSD or JSON Schema is not imported as plain XML or JSON.
            if (XmlHelpers.IsValidXmlSchema(data))
                return new XsdTypeImporter(desiredName, data, getUniqueName);

            if (XmlHelpers.IsValidXml(data))
                return new XmlTypeImporter(desiredName, data, getUniqueName);

            if (JsonHelpers.IsValidJsonSchema(data))
                return new JsonSchemaTypeImporter(desiredName, data, getUniqueName);

            if (JsonHelpers.IsValidJson(data))
                return new JsonTypeImporter(desiredName, data, getUniqueName);

            return new InvalidTypeImporter();
        }
    }
}
