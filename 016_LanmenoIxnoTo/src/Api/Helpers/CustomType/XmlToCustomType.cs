/*
 * Infers custom types from an XML sample, starting at the root element and recursing through child
 * elements and attributes. Each element becomes a list, complex or simple type depending on its
 * children, attributes and text. Sibling elements that share a local name are grouped, and
 * repeated siblings become a list property. As in the JSON path, the type entries built during the
 * walk are then merged, created and have their references refreshed, in that order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Class to create CustomTypes from XML.
    /// </summary>
    internal class XmlToCustomType : DataTypeToCustomType
    {
        /// <summary>
        /// Resolved once when the class is first used and shared by all instances.
        /// </summary>
        private static readonly INameUtility nameUtility = Resolver.Get<INameUtility>();

        private XDocument xmlDocument;

        public XmlToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
        { }

        /// <summary>
        /// Parses lazily and caches the result, but it returns null whenever the data fails
        /// validation, so callers must validate first.
        /// </summary>
        private XDocument XmlDocument
        {
            get {
                // If data cannot be created from this data
                if (!CanCreateFromData().CanCreate)
                    return null; // no doc

                // Load doc if not loaded before
                if (xmlDocument == null)
                {
                    xmlDocument = XDocument.Parse(data);
                }
                return xmlDocument;
            }
        }

        public override DataResult CanCreateFromData()
        {
            // DataType is Xml whether or not the data is well formed.
            return XmlHelpers.IsValidXml(data)
                ? new DataResult() { CanCreate = true, DataType = Data.Xml }
                : new DataResult() { CanCreate = false, DataType = Data.Xml, Error = "Data is not a Well formed XML" };
        }
        public override Beltaro.Domain.CustomType[] CreateFromData()
        {
            var dataResult = CanCreateFromData();
            if (!dataResult.CanCreate)
            {
                throw new Exception(dataResult.Error);
            }
            return CreateTypeFromXml();
        }
        private Beltaro.Domain.CustomType[] CreateTypeFromXml()
        {
            // When desiredName is null or empty, AddComplexType uses the root element's local
            // name.
            AddComplexType(XmlDocument.Root, desiredName);
            MergeDuplicateTypes(false);
            CreateCustomTypes();
            RefreshCustomTypeReferences();
            return customTypes.Values.ToArray();
        }

        private int AddComplexType(XElement xmlElement, string name = null)
        {
            // Root and nested types both pass true for allowNameWithoutSeed.
            var current = new ComplexType(GetUniqueName(string.IsNullOrEmpty(name) ? xmlElement.Name.LocalName : name, string.Empty, true));
            var key = AddTypeEntry(current);
            // Grouping by local name ignores namespaces, so a:item and b:item fall into one group.
            foreach (var group in xmlElement.Elements().GroupBy(element => element.Name.LocalName))
            {
                // The sibling with the most child elements plus attributes represents the group;
                // e.g. <x a="1"/> (1) loses to <x><p/><q/></x> (2).
                var child = group.OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();
                var validElementName = nameUtility.GetValidName(child.Name.LocalName);
                // A repeated child element becomes one list property.
                var index = group.Count() > 1 ? AddTypeEntry(new ListType(CreateType(child))) : CreateType(child);
                current.Properties.Add(new ComplexTypeProperty(validElementName, AddPropertyTypeMappingEntry(index)));

            }

            // Attribute properties are appended after all element properties.
            foreach (var att in xmlElement.Attributes())
            {
                var validAttributeName = nameUtility.GetValidName(att.Name.LocalName);
                var index = CreateType(att);

                current.Properties.Add(new ComplexTypeProperty(validAttributeName, AddPropertyTypeMappingEntry(index)));
            }

            return key;
        }

        private int CreateType(XAttribute attr)
        {
            // The checks run in order. "5" becomes long, "2.5" becomes double, and "True" becomes
            // bool. Because the integer test uses int range, "5000000000" becomes double.
            if (IsValidInteger(attr.Value))
                return AddTypeEntry(new SimpleType(typeof(long)));
            else if (IsValidDouble(attr.Value))
                return AddTypeEntry(new SimpleType(typeof(double)));
            else if (IsValidBool(attr.Value))
                return AddTypeEntry(new SimpleType(typeof(bool)));
            else
                return AddTypeEntry(new SimpleType(typeof(string)));
        }

        private int CreateType(XElement child)
        {
            // List detection comes before complex detection: an element whose children, two or
            // more, all share one name becomes a list; a single child makes an object.
            if (IsListType(child))
            {
                // IsListType guarantees at least two children, so First in AddGetNodeWithMostItems
                // has an item to return.
                var index = CreateType(AddGetNodeWithMostItems(child));
                return AddTypeEntry(new ListType(index));
            }
            else if (IsComplexType(child))
            {
                return AddComplexType(child);
            }
            else
            {
                // Leaf text uses the same order as attributes; an empty element fails every check
                // and becomes string.
                if (IsValidInteger(child.Value))
                    return AddTypeEntry(new SimpleType(typeof(long)));
                else if (IsValidDouble(child.Value))
                    return AddTypeEntry(new SimpleType(typeof(double)));
                else if (IsValidBool(child.Value))
                    return AddTypeEntry(new SimpleType(typeof(bool)));
                else
                    return AddTypeEntry(new SimpleType(typeof(string)));
            }
        }

        private XElement AddGetNodeWithMostItems(XElement child)
        {
            // The score counts direct child elements plus attributes; ties keep document order
            // because the sort is stable.
            return child.Elements().OrderByDescending(element => element.Elements().Count() + element.Attributes().Count()).First();
        }

        private bool IsListType(XElement child)
        {
            // <items><i/><i/></items> is a list; <a><b/></a> has one child and so falls through to
            // the complex check.
            return child.Elements().Count() > 1 && child.Elements().Select(element => element.Name.LocalName).Distinct(StringComparer.InvariantCulture).Count() == 1;
        }

        private bool IsComplexType(XElement child)
        {
            return child.HasElements || child.HasAttributes;
        }

        private bool IsValidBool(string value)
        {
            // bool.TryParse accepts only true or false, ignoring case; "1" has already matched as
            // an integer.
            return bool.TryParse(value, out _);
        }

        private bool IsValidDouble(string value)
        {
            // double.TryParse uses the current culture, so the accepted decimal separator depends
            // on it.
            return double.TryParse(value, out _);
        }

        private bool IsValidInteger(string value)
        {
            return int.TryParse(value, out _);
        }
    }
}
