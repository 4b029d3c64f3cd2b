using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api
{
    class XmlTypeImporter : TypeImporter
    {
        private static readonly INameUtility nameUtility = Resolver.Get<INameUtility>();

        public XmlTypeImporter(string desiredName, string data, Func<string, bool, string> getUniqueName)
            : base(desiredName, data, getUniqueName)
        {
        }

        private XDocument xmlDocument;

        private XDocument XmlDocument
        {
            get
            {
                // Returns null rather than throwing when the data is not well-formed XML, so
                // callers must check GetImportInfo first.
                if (!GetImportInfo().CanCreate)
                    return null;

                return xmlDocument ?? (xmlDocument = XDocument.Parse(data));
            }
        }

        public override ImportInfo GetImportInfo()
        {
            if (!XmlHelpers.IsValidXml(data))
                return ImportInfo.ForError("Data is not a Well formed XML");

            return ImportInfo.ForDataType(DataType.Xml);
        }

        public override CustomType[] CreateFromData()
        {
            if (!GetImportInfo().CanCreate)
                throw new Exception(GetImportInfo().Error);

            return CreateTypeFromXml();
        }

        private CustomType[] CreateTypeFromXml()
        {
            // Order matters: the type graph is built first, duplicates merged before custom types
            // exist, then references are refreshed to point at the merged types.
            AddComplexType(XmlDocument.Root, desiredName);
            MergeDuplicateTypes(false);
            CreateCustomTypes();
            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }

        private int AddComplexType(XElement xmlElement, string name = null)
        {
            // Create complex type for object and add entry for it
            var complexType = new ComplexType(GetUniqueName(string.IsNullOrEmpty(name) ? xmlElement.Name.LocalName : name, string.Empty, true));
            var typeEntryKey = AddTypeEntry(complexType);

            // Child elements are added before attributes, so an attribute with the same sanitized
            // name as an element yields two properties of that name.
            foreach (var group in xmlElement.Elements().GroupBy(element => element.Name.LocalName))
            {
                var child = group.OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();
                // Sanitize property names
                var propertyName = nameUtility.GetValidName(child.Name.LocalName);

                // Add the type of the complex type property and add an entry for it in the property type mappings;
                // a repeated child element becomes one list property
                var propertyType = group.Count() > 1 ? AddTypeEntry(new ListType(CreateType(child))) : CreateType(child);
                complexType.Properties.Add(new ComplexTypeProperty(propertyName, AddPropertyTypeMappingEntry(propertyType)));
            }

            foreach (var attribute in xmlElement.Attributes())
            {
                // Sanitize property names
                var propertyName = nameUtility.GetValidName(attribute.Name.LocalName);

                // Add the type of the complex type property and add an entry for it in the property type mappings
                var propertyType = CreateType(attribute);
                complexType.Properties.Add(new ComplexTypeProperty(propertyName, AddPropertyTypeMappingEntry(propertyType)));
            }
            return typeEntryKey;
        }

        private int CreateType(XAttribute attr)
        {
            // Checked from narrowest to widest: "5" becomes long, "5.5" double, "true" bool, and
            // anything else string.
            if (IsValidInteger(attr.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(long)));
            }
            if (IsValidDouble(attr.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(double)));
            }
            if (IsValidBool(attr.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(bool)));
            }
            return AddTypeEntry(new SimpleType(typeof(string)));
        }

        private int CreateType(XElement child)
        {
            // A list is tested before a complex type, so an element whose children, two or more,
            // all share one name becomes a list rather than an object; a single child makes an object.
            if (IsListType(child))
            {
                // In this case we take the element with the most child items
                var listItemType = CreateType(AddGetNodeWithMostItems(child));
                return AddTypeEntry(new ListType(listItemType));
            }
            if (IsComplexType(child))
            {
                return AddComplexType(child, null);
            }
            // An element with no children or attributes is typed from its text; an empty element
            // becomes string since none of the parses accept "".
            if (IsValidInteger(child.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(long)));
            }
            if (IsValidDouble(child.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(double)));
            }
            if (IsValidBool(child.Value))
            {
                return AddTypeEntry(new SimpleType(typeof(bool)));
            }

            return AddTypeEntry(new SimpleType(typeof(string)));
        }

        private XElement AddGetNodeWithMostItems(XElement child) =>
            child.Elements().OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();

        private bool IsListType(XElement child) =>
            child.Elements().Count() > 1 && child.Elements().Select(element => element.Name.LocalName).Distinct(StringComparer.InvariantCulture).Count() == 1;//if more than one then it isn't a List;

        private bool IsComplexType(XElement child) => child.HasElements || child.HasAttributes;

        private bool IsValidBool(string value) => bool.TryParse(value, out var _);

        private bool IsValidDouble(string value) => double.TryParse(value, out var _);

        /// <summary>
        /// Only values within int range pass, although they are stored as long; a larger whole
        /// number like 3000000000 falls through to double.
        /// </summary>
        private bool IsValidInteger(string value) => int.TryParse(value, out var _);
    }
}
