/*
 * Builds custom type definitions from an XSD string. Once CanCreateFromData accepts the data, the
 * root's top-level element declarations are walked, and each inline or named complex type becomes
 * a ComplexType entry. Its elements and attributes become properties whose types CreateType maps
 * to simple types, lists or further complex types, all added through the base class's AddTypeEntry
 * and AddPropertyTypeMappingEntry. Named complex types are remembered by name and inline ones by
 * their element, and both are registered before their bodies are read, so recursive schemas
 * terminate. The parsed document and the schema namespace prefix are cached on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class XsdToCustomType : DataTypeToCustomType
    {
        /// <summary>
        /// Parsed form of data, filled lazily by the XmlDocument property and reused afterwards.
        /// </summary>
        private XDocument xmlDocument;
        /// <summary>
        /// Maps a named complexType's name attribute to its type entry index. Lookups are
        /// case-sensitive, unlike the case-insensitive document search that finds the element.
        /// </summary>
        private readonly Dictionary<string, int> complexTypeEntriesRegistry;
        /// <summary>
        /// Maps an element with an inline complexType to the type entry created for it.
        /// </summary>
        private readonly Dictionary<XElement, int> inlineComplexTypeEntriesRegistry = new Dictionary<XElement, int>();
        /// <summary>
        /// Cached schema namespace prefix returned by NamespaceIdentifier; null until first read.
        /// </summary>
        private string attributeName; 

        public XsdToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName)
            : base(desiredName, data, getUniqueName)
        {
            complexTypeEntriesRegistry = new Dictionary<string, int>();
        }

        /// <summary>
        /// Every access re-runs the schema check, so it returns null for invalid data even after a
        /// successful parse. Parsing happens only on the first valid access.
        /// </summary>
        private XDocument XmlDocument 
        {
            get
            {
                if (CanCreateFromData().CanCreate is false)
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

        private string NamespaceIdentifier
        {
            get 
            {
                if (attributeName == null)
                {
                    // Searches every attribute in the document for one whose value is the XML
                    // Schema namespace URI. Its local name is the declared prefix, for example
                    // "xsd" for an xmlns:xsd declaration.
                    XAttribute attribute = XmlDocument.Root.DescendantsAndSelf()
                    .Attributes()
                    .Where(attr => attr.Value.Equals("http://www.w3.org/2001/XMLSchema"))
                    .FirstOrDefault();

                    // With no such declaration the prefix defaults to "xs". IsString, IsInteger
                    // and the other type checks build names like "xs:string" from it.
                    attributeName = attribute?.Name?.LocalName ?? "xs";
                }

                return attributeName;
            }

        }

        /// <summary>
        /// Validity is decided only by XmlHelpers.IsValidXmlSchema. DataType is set to Xsd in both
        /// outcomes, and Error only on failure.
        /// </summary>
        public override DataResult CanCreateFromData()
        {
            var result = new DataResult();
            if (XmlHelpers.IsValidXmlSchema(data) == false)
            {
                result.CanCreate = false;
                result.DataType = Data.Xsd;
                result.Error = "Data is not a Well formed XSD";
            }
            else
            {
                result.CanCreate = true;
                result.DataType = Data.Xsd;
            }
            return result;
        }

        public override CustomType[] CreateFromData()
        {
            if (CanCreateFromData().CanCreate is false)
            {
                // The message comes from a second CanCreateFromData call, which gives the same
                // error text as the first.
                throw new Exception(CanCreateFromData().Error);
            }
            return CreateTypeFromXsd();
        }

        private CustomType[] CreateTypeFromXsd()
        {
            // The order matters. All entries must exist before the base's MergeDuplicateTypes,
            // CreateCustomTypes and RefreshCustomTypeReferences run, and customTypes is read only
            // after them.
            ProcessElement(XmlDocument.Root);
            MergeDuplicateTypes(true);
            CreateCustomTypes();
            RefreshCustomTypeReferences();
            return customTypes.Values.ToArray();
        }

        /// <summary>
        /// Only direct "element" children of the given element are examined. An element with a
        /// simple or built-in type matches neither branch and adds nothing.
        /// </summary>
        private void ProcessElement(XElement parentElement)
        {
            IEnumerable<XElement> elementElements = GetChildElementsByElementName(parentElement, "element");
            

            foreach (XElement element in elementElements)
            {
                if (ElementHasComplexType(element))
                {
                    ProcessElementWithComplexType(element);
                } else if (ElementTypeIsComplexType(element, "type"))
                {
                    ProccessElementWithComplexTypeAttr(element);
                }
            }
        }

        private int ProccessElementWithComplexTypeAttr(XElement element)
        {
            // The type attribute is used as written, prefix included. It therefore matches only a
            // complexType whose name equals the full value, case-insensitively.
            string type = GetAttributeByName(element, "type").Value;
            return ProcessXsdComplexType(GetElementByNameAttr(type, "complexType"));
        }

        private int ProcessElementWithComplexType(XElement element)
        {
            string name = GetAttributeByName(element, "name").Value;
            // The registry is keyed by the element itself, so a second element with the same
            // name but its own inline type gets its own entry.
            if (inlineComplexTypeEntriesRegistry.ContainsKey(element))
            {
                return inlineComplexTypeEntriesRegistry[element];
            }

            ComplexType complexType = CreateComplexType(name);
            // Registered before the body is processed so that reaching the same element again
            // returns this entry rather than looping forever.
            int complexTypeRef = AddTypeEntry(complexType);
            inlineComplexTypeEntriesRegistry[element] = complexTypeRef;
            ProcessXsdComplexType(GetChildElementsByElementName(element, "complexType").First(), complexType);
            return complexTypeRef;            
        }

        /// <summary>
        /// The first type entry created (types still empty) takes desiredName when one is given;
        /// later ones use the element or type name. Every name then passes through GetUniqueName.
        /// </summary>
        private ComplexType CreateComplexType(string elementName)
        {
            string name = elementName;
            if (types.Any() is false)
            {
                name = string.IsNullOrEmpty(desiredName) ? elementName : desiredName;
            }
            string uniqueName = GetUniqueName(name, string.Empty, true);
            return new ComplexType(uniqueName);
        }

        private void ProcessXsdComplexType(XElement complexTypeElement, ComplexType complexType)
        {
            // Direct sequence and choice children are gathered here. Choice members become
            // ordinary properties too, so every alternative appears on the type.
            var sequenceCollection = complexTypeElement.Elements().Where(e => e.Name.LocalName == "sequence");
            var choiceCollection = complexTypeElement.Elements().Where(e => e.Name.LocalName == "choice");
            var childElements = complexTypeElement.Elements().Where(e => e.Name.LocalName == "element" || e.Name.LocalName == "attribute");
            // Despite the variable name, these are the extension elements under complexContent.
            // Their sequences, attributes and elements are merged into this type's own.
            var complexContentRestrictionTypes = GetChildElementsByElementName(complexTypeElement, "complexContent")
                .SelectMany(cc => GetChildElementsByElementName(cc, "extension"));

            sequenceCollection = sequenceCollection.Concat(complexContentRestrictionTypes.
                SelectMany(ext => GetChildElementsByElementName(ext, "sequence")));

            childElements = childElements
                .Concat(complexContentRestrictionTypes.SelectMany(ext => GetChildElementsByElementName(ext, "attribute")))
                .Concat(complexContentRestrictionTypes.SelectMany(ext => GetChildElementsByElementName(ext, "element")));

            AddSequenceProperties(complexType, sequenceCollection.Concat(choiceCollection));
            AddChildProperties(complexType, childElements);

            // For simpleContent, the extension's attributes become properties, and the text value
            // becomes one more property typed from the extension's base attribute.
            if (IsSimpleContentType(complexTypeElement, out var baseType))
            {
                XElement simpleContentElement = GetChildElementsByElementName(complexTypeElement, "simpleContent").First();
                XElement extensionElement = GetChildElementsByElementName(simpleContentElement, "extension").First();
                IEnumerable<XElement> attributesElements = GetChildElementsByElementName(extensionElement, "attribute");
                AddChildProperties(complexType, attributesElements);

                var name = GetValidName(complexType);

                // A synthetic element carrying name and type attributes lets CreateType map the
                // base type exactly as it would a declared element.
                XElement typeElement = new XElement(XName.Get("name"), new XAttribute("name", name), new XAttribute("type", baseType));
                int typeMapping = CreateType(typeElement, "type");
                // GetValidName is called again here rather than reusing name, and the result also
                // passes through GetUniqueName.
                complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(GetValidName(complexType), string.Empty, true), AddPropertyTypeMappingEntry(typeMapping)));
            }
        }

        private void AddSequenceProperties(ComplexType complexType, IEnumerable<XElement> collectionElements)
        {

            foreach (var collectionElement in collectionElements)
            {
                // Each child is handled with collectionElement as its collection, so a nested
                // sequence or choice uses its own maxOccurs, not that of the outer one.
                IEnumerable<XElement> childElements = collectionElement.Elements();
                foreach (var childElement in childElements)
                {
                    if (childElement.Name.LocalName == "sequence" || childElement.Name.LocalName == "choice")
                    {
                        AddSequenceProperties(complexType, new List<XElement>() { childElement });
                    }
                    else
                    {
                        // Children without a name, such as annotation, are passed on and dropped
                        // by AddProperty's null-name check.
                        AddProperty(complexType, collectionElement, childElement);
                    }
                }
            }
        }

        private void AddProperty(ComplexType complexType, XElement collectionElement, XElement propertyElement)
        {

            // maxOccurs is read from the enclosing sequence or choice and from the property
            // element; either one can make the member a list. An element of a named complex type
            // is left to CreateType, which wraps it by its own maxOccurs.
            var maxOccurs = GetAttributeByName(collectionElement, "maxOccurs")?.Value;
            var elementMaxOccurs = ElementTypeIsComplexType(propertyElement, "type") ? null : GetAttributeByName(propertyElement, "maxOccurs")?.Value;
            // Through GetAttributeByName, an element with only a ref attribute takes its name from
            // the referenced declaration.
            var name = GetAttributeByName(propertyElement, "name")?.Value;
            if (name == null)
            {
                return;
            }
            int propertyType;
            // An absent maxOccurs or a value of exactly 1 on the collection, together with an absent
            // maxOccurs or a value of 0 or 1 on the element, gives a single value; "unbounded" or any
            // other number wraps the type in a list. A non-numeric value other than "unbounded"
            // makes int.Parse throw.
            if ((maxOccurs == null || !maxOccurs.Equals("unbounded") && int.Parse(maxOccurs) == 1)
                && (elementMaxOccurs == null || !elementMaxOccurs.Equals("unbounded") && int.Parse(elementMaxOccurs) <= 1))
            {
                // Example: a sequence without maxOccurs holding an element with maxOccurs="1"
                // gives a plain property of the element's mapped type.
                propertyType = CreateType(propertyElement, "type");
            }
            else 
            {
                // Example: a sequence with maxOccurs="unbounded" around an element with no
                // maxOccurs still wraps the element's type in a ListType.
                propertyType = AddTypeEntry(new ListType(CreateType(propertyElement, "type")));
            }
            complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(name, string.Empty, true), AddPropertyTypeMappingEntry(propertyType)));
        }

        private string GetValidName(IEnumerable<string> names, string name, int discriminator = 0)
        {

            // Discriminator 0 yields the bare name; otherwise the number is appended, giving
            // "Value", "Value1", "Value2" and so on.
            Func<string> validName = () =>
            {
                return discriminator == 0 ? name : name + discriminator;
            };

            if (names.Contains(validName()) is false)
            {
                return validName();
            }

            // Example: if names holds "Value" and "Value1", the calls go 0, 1, 2 and return
            // "Value2".
            return GetValidName(names, name, discriminator + 1);
        }

        private int ProcessXsdComplexType(XElement complexTypeElement)
        {
            // The complexType is expected to have a name attribute; Value is read without a null
            // check.
            string complexTypeName = GetAttributeByName(complexTypeElement, "name").Value;
            if (complexTypeEntriesRegistry.ContainsKey(complexTypeName))
            {
                return complexTypeEntriesRegistry[complexTypeName];
            }
            ComplexType complexType = CreateComplexType(complexTypeName);
            int complexTypeRef = AddTypeEntry(complexType);
            // Registration comes before the base type and body are processed, so a type that
            // refers to itself gets this index back instead of recursing.
            complexTypeEntriesRegistry.Add(complexTypeName, complexTypeRef);


            if (HasBaseType(complexTypeElement, out string baseType))
            {
                // The prefix up to ':' is stripped from base, so base="tns:Animal" looks up a
                // complexType named "Animal". The base is fully processed before this type's own
                // properties.
                complexType.BaseTypeMapping = ProcessXsdComplexType(GetElementByNameAttr(baseType.Substring(baseType.IndexOf(':') + 1), "complexType"));
            }

            ProcessXsdComplexType(complexTypeElement, complexType);
            return complexTypeRef;
        }

        private bool HasBaseType(XElement complexTypeElement, out string baseTypeName)
        {
            IEnumerable<XElement> complexContentElements = GetChildElementsByElementName(complexTypeElement, "complexContent");
            if (complexContentElements.Any())
            {
                // Only the first complexContent and its first extension are read; a complexContent
                // without an extension has no base type here.
                XElement complexContentElement = GetChildElementsByElementName(complexContentElements.First(), "extension").FirstOrDefault();
                // When there is no extension, complexContentElement is null, GetAttributeByName
                // returns null, and the method reports no base type.
                XAttribute baseTypeAttribute = GetAttributeByName(complexContentElement, "base");
                baseTypeName = baseTypeAttribute?.Value;

                return baseTypeAttribute != null;

            }
            baseTypeName = null;
            return false;
        }

        private IEnumerable<XElement> GetChildElementsByElementName(XElement element, string name)
        {
            // A null element yields an empty sequence, so callers can chain lookups without null
            // checks.
            if (element == null)
            {
                return Enumerable.Empty<XElement>();
            }
            // Only the local name is compared, so elements match whatever namespace prefix the
            // schema uses. The comparison is case-sensitive.
            return element.Elements().Where(e => e.Name.LocalName.Equals(name, StringComparison.CurrentCulture));
        }


        private int CreateType(XElement element, string typeAttrName = "type")
        {

            // The checks run in a fixed order. Built-in types named by the attribute come first,
            // then inline complex type, direct sequence, named complex type, inline simple type,
            // named simple type, and finally string.
            if (IsString(element, typeAttrName))
            {
                return AddTypeEntry(new SimpleType(typeof(string)));
            }
            else if (IsBoolean(element, typeAttrName))
            {
                return AddTypeEntry(new SimpleType(typeof(bool)));
            }
            else if (IsDate(element, typeAttrName))
            {
                return AddTypeEntry(new SimpleType(typeof(DateTime)));
            }
            else if (IsInteger(element, typeAttrName))
            {
                // Every integer variant recognised by IsInteger maps to long.
                return AddTypeEntry(new SimpleType(typeof(long)));
            }
            else if (IsDecimal(element, typeAttrName))
            {
                return AddTypeEntry(new SimpleType(typeof(decimal)));
            }
            else if (ElementHasComplexType(element))
            {
               return ProcessElementWithComplexType(element);
            }
            else if (ElementHasSequence(element))
            {
                // Only the first sequence and its first element are used, so an element wrapping a
                // multi-member sequence yields the type of that first member.
                XElement sequenceElement = GetChildElementsByElementName(element, "sequence").First();
                XElement childSequenceElement = GetChildElementsByElementName(GetChildElementsByElementName(element, "sequence").First(), "element").First();
                XAttribute maxOccurrsAttribute = GetAttributeByName(sequenceElement, "maxOccurrs");
                if (maxOccurrsAttribute == null || maxOccurrsAttribute.Value == "0" || maxOccurrsAttribute.Value == "1")
                {
                    return CreateType(childSequenceElement, "type");
                }
                
                return AddTypeEntry(new ListType(CreateType(childSequenceElement, "type")));
                
            }
            else if (ElementTypeIsComplexType(element, typeAttrName))
            {
                XElement complexTypeElement = GetElementByNameAttr(GetAttributeByName(element, typeAttrName).Value, "complexType");

                var maxOccursAttribute = GetAttributeByName(element, "maxOccurs");
                // Example: maxOccurs="3" or "unbounded" wraps the type in a ListType, while "0",
                // "1" or no attribute returns the shared complex type entry directly.
                if (maxOccursAttribute == null || (maxOccursAttribute.Value != "unbounded" && int.Parse(maxOccursAttribute.Value) <= 1))
                {
                    return ProcessXsdComplexType(complexTypeElement);
                }
                else
                {
                    return AddTypeEntry(new ListType(ProcessXsdComplexType(complexTypeElement)));
                }

            }
            else if (ElementHasSimpleType(element))
            {
                XElement simpleTypeElement = GetChildElementsByElementName(element, "simpleType").FirstOrDefault();
                if (simpleTypeElement != null)
                {
                    XElement restrictionElement = GetChildElementsByElementName(simpleTypeElement, "restriction").FirstOrDefault();                    
                    if (restrictionElement != null)
                    {
                        // Recurses on the restriction's base attribute, so an enumeration with
                        // base="xs:string" maps to string.
                        return CreateType(restrictionElement, "base");
                    }
                }                
            } 
            else if (GetAttributeByName(element, typeAttrName) != null)
            {
                string typeAttributeValue = GetAttributeByName(element, typeAttrName).Value;
                // Looks up a named simpleType matching the full type value. A built-in name that
                // none of the checks above matched finds nothing here.
                XElement simpleTypeElement = GetElementByNameAttr(typeAttributeValue, "simpleType");

                // With no simpleType found, GetChildElementsByElementName receives null and
                // returns empty. For example, type="xs:dateTime" matches no check, finds no
                // restriction, and ends at the string fallback.
                XElement restrictionElement = GetChildElementsByElementName(simpleTypeElement, "restriction").FirstOrDefault();
                if (restrictionElement != null)
                {
                    return CreateType(restrictionElement, "base");
                }
                
            }


            return AddTypeEntry(new SimpleType(typeof(string)));
        }

        private void AddChildProperties(ComplexType complexType, IEnumerable<XElement> childElements)
        {
            // Used for direct element and attribute children. No maxOccurs is read here, so only
            // CreateType's own rules can make such a property a list.
            foreach (XElement childElement in childElements)
            {
                var name = GetAttributeByName(childElement, "name")?.Value;
                if (name == null)
                {
                    continue;
                }
                int type = CreateType(childElement, "type");
                complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(name, string.Empty, true), AddPropertyTypeMappingEntry(type)));
            }
        }


        /// <summary>
        /// Gathers property names starting from this type and stepping through BaseTypeMapping
        /// entries in types, then asks for the first free "Value" name.
        /// </summary>
        private string GetValidName(ComplexType complexType)
        {
            IEnumerable<string> names = Enumerable.Empty<string>();
            do
            {
                names = names.Concat(complexType.Properties.Select(p => p.Name));
                if (complexType.BaseTypeMapping.HasValue)
                {
                    complexType = (types[complexType.BaseTypeMapping.Value] as ComplexType);
                }

            } while (complexType.BaseTypeMapping != null);
            return GetValidName(names, "Value", 0);
        }


        private bool IsSimpleContentType(XElement complexTypeElement, out string baseType)
        {
            IEnumerable<XElement> complexContentElements = GetChildElementsByElementName(complexTypeElement, "simpleContent");
            if (complexContentElements.Any())
            {
                // Only the first simpleContent and its first extension are read; the base
                // attribute of that extension gives baseType.
                XElement complexContentElement = GetChildElementsByElementName(complexContentElements.First(), "extension").First();
                XAttribute baseAttribute = GetAttributeByName(complexContentElement, "base");
                baseType = baseAttribute?.Value;

                return baseType != null;

            }
            baseType = null;
            return false;
        }

        private bool ElementHasSequence(XElement element)
        {
            var hasSequence = GetChildElementsByElementName(element, "sequence").Any();
            return hasSequence;
        }
        private bool ElementHasSimpleType(XElement element)
        {
            // Matches an inline simpleType child case-insensitively, unlike
            // GetChildElementsByElementName, which CreateType then uses to fetch it.
            return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("simpleType", StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        private bool ElementTypeIsComplexType(XElement element, string typeAttrName = "type")
        {
            // An absent type attribute becomes an empty string, which finds no complexType unless
            // one has an empty name.
            XElement complexTypeElement = GetElementByNameAttr(GetAttributeByName(element, typeAttrName)?.Value ?? string.Empty, "complexType");
            return complexTypeElement != null;
        }

        private bool IsReference(XElement element)
        {
            return element.Attributes().Any(attr => attr.Name.LocalName.Equals("ref", StringComparison.InvariantCultureIgnoreCase));
        }

        private XElement GetElementByNameAttr(string nameAttr, string typeAttrNames)
        {
            // Among all elements whose name attribute matches, the first in document order with
            // the requested local name is returned. A same-named element of another kind does not
            // interfere.
            return GetElementByNameAttr(nameAttr).FirstOrDefault(el => el.Name.LocalName.Equals(typeAttrNames, StringComparison.InvariantCultureIgnoreCase));
            
        }

        private IEnumerable<XElement> GetElementByNameAttr(string nameAttr)
        {
            // The search covers every descendant, not only top-level declarations, and compares
            // names case-insensitively.
            return XmlDocument.Root.DescendantsAndSelf()
               .Where(element => GetAttributeByNameNonRecursive(element, "name") != null)
               .Where(element => GetAttributeByNameNonRecursive(element, "name").Value.Equals(nameAttr, StringComparison.InvariantCultureIgnoreCase));
        }

        private XAttribute GetAttributeByNameNonRecursive(XElement element, string attrName)
        {
            // SingleOrDefault throws when two attributes share the local name, for example the
            // same name in two namespaces.
            return element.Attributes().SingleOrDefault(attr => attr.Name.LocalName.Equals(attrName, StringComparison.InvariantCultureIgnoreCase));
        }

        private bool IsString(XElement element, string attrName = "type")
        {
            // Example: with an xmlns:xsd declaration, "xsd:string" matches and "xs:string" does
            // not.
            bool isString = GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:string", StringComparison.InvariantCultureIgnoreCase) == true;
            return isString;
        }

        private bool IsBoolean(XElement element, string attrName = "type")
        {
            bool isBoolean = GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:boolean", StringComparison.InvariantCultureIgnoreCase) == true;
            return isBoolean;
        }
        private bool IsDate(XElement element, string attrName = "type")
        {
            bool isDate = GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:date", StringComparison.InvariantCultureIgnoreCase) == true;
            return isDate;
        }
        private bool IsInteger(XElement element, string attrName = "type")
        {
            return new string[] { $"{NamespaceIdentifier}:integer", $"{NamespaceIdentifier}:short", $"{NamespaceIdentifier}:byte", $"{NamespaceIdentifier}:int", $"{NamespaceIdentifier}:long" }.Any(type =>
            {
                bool isInt = GetAttributeByName(element, attrName)?.Value?.Equals(type, StringComparison.InvariantCultureIgnoreCase) == true;
                return isInt;
            });
        }
        private bool IsDecimal(XElement element, string attrName = "type")
        {
            // Only decimal and float are listed, so a type such as double reaches the string
            // fallback in CreateType.
            return new string[] { $"{NamespaceIdentifier}:decimal", $"{NamespaceIdentifier}:float" }.Any(type =>
            {
                bool isDecimal = GetAttributeByName(element, attrName)?.Value?.Equals(type, StringComparison.InvariantCultureIgnoreCase) == true;
                return isDecimal;
            });
        }

        private bool ElementHasComplexType(XElement element)
        {
            // The child's local name is compared case-insensitively against "ComplexType".
            return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("ComplexType", StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        private XAttribute GetAttributeByName(XElement element, string attrName)
        {
            if (element == null)
            {
                return null;
            }

            if (attrName == null)
            {
                return null;
            }

            // An element such as a ref-only element declaration that lacks the attribute is
            // resolved through the declaration its ref names. That declaration may itself hold a
            // ref, which is followed in turn.
            if (HasAttribute(element, attrName) is false && IsReference(element) is true)
            {
                string refName = GetAttributeByName(element, "ref")?.Value ?? string.Empty;
                // The ref value is compared as written, and the first element in document order
                // with that name attribute is used; if none exists, the null element makes the
                // result null.
                XElement refElement = GetElementByNameAttr(refName).FirstOrDefault();
                return GetAttributeByName(refElement, attrName);               
            }

            return GetAttributeByNameNonRecursive(element, attrName);

        }

        private static bool HasAttribute(XElement element, string name)
        {
            // Presence is tested by local name, case-insensitively, matching how
            // GetAttributeByNameNonRecursive looks the attribute up.
            return element.Attributes().Any(attr => attr.Name.LocalName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }         
    }
}
