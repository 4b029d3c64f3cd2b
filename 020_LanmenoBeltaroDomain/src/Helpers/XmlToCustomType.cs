/*
 * Infers a set of custom types from an XML sample. The root element becomes a complex type named
 * desiredName, or the root's local name when desiredName is empty. Its child elements, grouped by
 * local name, and its attributes become properties. Scalar types are guessed by trying integer,
 * then double, then bool parsing, with string as the fallback. The parsed document is cached
 * lazily, and after the walk the base-class merge, create and reference-refresh passes run in
 * order before customTypes is returned.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class XmlToCustomType : DataTypeToCustomType
    {
        /// <summary>
        /// Filled on the first successful read of XmlDocument and reused afterwards.
        /// </summary>
        private XDocument xmlDocument;

        public XmlToCustomType(string desiredName, string data,
            Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName) { }

        /// <summary>
        /// Validation runs again on every read. The getter returns null, and never parses, when the
        /// data is not well-formed.
        /// </summary>
        private XDocument XmlDocument
        {
            get
            {
                if (!CanCreateFromData().CanCreate)
                {
                    return null;
                }
                if (xmlDocument == null)
                {
                    xmlDocument = XDocument.Parse(data);
                }
                return xmlDocument;
            }
        }
        /// <summary>
        /// Only well-formedness is checked. DataType is Xml whether or not the check passes.
        /// </summary>
        public override DataResult CanCreateFromData()
        {
            if (!XmlHelpers.IsValidXml(data))
            {
                return new DataResult
                {
                    CanCreate = false,
                    DataType = Data.Xml,
                    Error = "Data is not a Well formed XML"
                };
            }

            return new DataResult
            {
                CanCreate = true,
                DataType = Data.Xml
            };
        }

        public override CustomType[] CreateFromData()
        {
            if (!CanCreateFromData().CanCreate)
            {
                throw new Exception(CanCreateFromData().Error);
            }
            return CreateTypeFromXml();
        }
        private CustomType[] CreateTypeFromXml()
        {
            // XmlDocument is non-null here because CreateFromData has already validated the data.
            AddComplexType(XmlDocument.Root, desiredName);

            MergeDuplicateTypes(false);

            CreateCustomTypes();

            RefreshCustomTypeReferences();

            return customTypes.Values.ToArray();
        }
        private int AddComplexType(XElement xmlElement, string name = null)
        {
            // Root calls pass desiredName. Nested calls pass no name, so they use the element's
            // own local name.
            var complexType = new ComplexType(GetUniqueName(string.IsNullOrEmpty(name) ? xmlElement.Name.LocalName : name, string.Empty, true));

            var typeMappingIndex = AddTypeEntry(complexType);

            foreach (var group in xmlElement.Elements().GroupBy(element => element.Name.LocalName))
            {
                // The representative of each same-named group is the element with the most child
                // elements plus attributes. The first one in document order wins a tie.
                var child = group.OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();
                var validPropertyName = Names.GetValidName(child.Name.LocalName);
                // A repeated name becomes a list. For example, <order><item/><item/></order> gives
                // property item as a list of item's type. A single element can still become a list
                // when its own children are list-shaped.
                var propertyTypeMappingIndex = group.Count() > 1 ? AddTypeEntry(new ListType(CreateType(child))) : CreateType(child);
                complexType.Properties.Add(new ComplexTypeProperty(validPropertyName, AddPropertyTypeMappingEntry(propertyTypeMappingIndex)));
            }

            // Attribute properties are added after all element properties.
            foreach (var attr in xmlElement.Attributes())
            {
                var validPropertyName = Names.GetValidName(attr.Name.LocalName);
                var propertyTypeMappingIndex = CreateType(attr);
                complexType.Properties.Add(new ComplexTypeProperty(validPropertyName, AddPropertyTypeMappingEntry(propertyTypeMappingIndex)));
            }

            return typeMappingIndex;
        }
        /// <summary>
        /// Check order decides overlaps: "1" becomes long, never bool. Because int.TryParse is
        /// used, "3000000000" fails the integer check and becomes double.
        /// </summary>
        private int CreateType(XAttribute attr)
        {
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
            // An element is treated as a list when its child elements, two or more, all share one
            // local name; a single child element makes an object. Attributes on the list element
            // itself are ignored in that case.
            if (IsListType(child))
            {
                // The list's item type is inferred from its richest child element only.
                var itemWithMostItems = AddGetNodeWithMostItems(child);
                var typeMappingIndex = CreateType(itemWithMostItems);
                return AddTypeEntry(new ListType(typeMappingIndex));
            }


            // An element with children or attributes becomes a complex type. A leaf is typed by
            // its text, so an empty <a/> has value "" and becomes string.
            if (IsComplexType(child))
            {
                return AddComplexType(child);
            }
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

        private XElement AddGetNodeWithMostItems(XElement child)
        {
            return child.Elements().OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();
        }
        private bool IsListType(XElement child)
        {
            // For example, <l><x/><x/></l> is a list, while <l><x/><y/></l> and <l><x/></l> are
            // not.
            return child.Elements().Count() > 1 && child.Elements().Select(element => element.Name.LocalName).Distinct(StringComparer.InvariantCulture).Count() == 1;
        }
        private bool IsComplexType(XElement child)
        {
            return child.HasElements || child.HasAttributes;
        }
        private bool IsValidBool(string value)
        {
            bool num;
            // Boolean.TryParse accepts only "true" or "false", ignoring case and surrounding
            // whitespace.
            return Boolean.TryParse(value, out num);
        }

        private bool IsValidDouble(string value)
        {
            double num;

            // Without a format provider, parsing uses the current culture's number format.
            return Double.TryParse(value, out num);
        }

        private bool IsValidInteger(string value)
        {
            int num;
            return int.TryParse(value, out num);
        }
    }
}
