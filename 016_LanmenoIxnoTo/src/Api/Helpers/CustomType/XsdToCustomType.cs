/*
 * Turns XSD schema text into an array of custom types. The text is checked with
 * XmlHelpers.IsValidXmlSchema, parsed lazily into an XDocument, and walked from each top-level
 * element. Elements that have an inline complexType, or whose type attribute names a complexType
 * declared anywhere in the document, become ComplexType entries. Their properties come from
 * sequences, choices, direct elements and attributes, and complexContent and simpleContent
 * extensions. CreateType resolves each property type: it maps schema primitives to string, bool,
 * DateTime, long or decimal, wraps repeated elements in ListType, follows ref attributes and
 * simpleType restrictions, and otherwise falls back to string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType;

internal class XsdToCustomType : DataTypeToCustomType
{

    /// <summary>
    /// Parsed on first access through XmlDocument and reused afterwards; it stays null while the
    /// data fails validation.
    /// </summary>
    XDocument xmlDocument;
    /// <summary>
    /// Maps a named complexType's name to its entry key, so each named type is built once and
    /// self-referencing or mutually referencing types resolve to the existing entry.
    /// </summary>
    readonly Dictionary<string, int> complexTypeEntriesRegistry;
    /// <summary>
    /// Entry key for each element that declares its own inline complexType.
    /// </summary>
    readonly Dictionary<XElement, int> inlineComplexTypeEntriesRegistry = new Dictionary<XElement, int>();
    /// <summary>
    /// Cached schema namespace prefix used to recognise primitive type names; null means it has not
    /// been looked up yet.
    /// </summary>
    string attributeName;

    public XsdToCustomType(string desiredName, string data, Func<string, bool, string> getUniqueName) : base(desiredName, data, getUniqueName)
    {
        complexTypeEntriesRegistry = new Dictionary<string, int>();
    }

    /// <summary>
    /// Returns null instead of throwing when the data fails validation, and the validation runs
    /// again on every access.
    /// </summary>
    XDocument XmlDocument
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
    string NamespaceIdentifier
    {
        get
        {
            if (attributeName == null)
            {
                // The prefix is the local name of the first attribute in the document whose value
                // is the XML Schema namespace, so an xmlns:xsd declaration gives "xsd"; if no such
                // attribute exists, "xs" is used.
                var operatorAttribute = XmlDocument.Root.DescendantsAndSelf().Attributes().Where(attr => attr.Value.Equals("http://www.w3.org/2001/XMLSchema")).FirstOrDefault();

                attributeName = operatorAttribute?.Name?.LocalName ?? "xs";
            }

            return attributeName;
        }
    }

    public override DataResult CanCreateFromData()
    {
        if (!XmlHelpers.IsValidXmlSchema(data))
        {
            return new DataResult() { CanCreate = false, DataType = Data.Xsd, Error = "Data is not a Well formed XSD" };
        }

        return new DataResult()
        {
            CanCreate = true,
            DataType = Data.Xsd
        };
    }

    /// <summary>
    /// When the data is not a well-formed schema this throws a plain Exception carrying the
    /// validation message; CanCreateFromData is evaluated a second time to obtain that message.
    /// </summary>
    public override Beltaro.Domain.CustomType[] CreateFromData()
    {
        if (!CanCreateFromData().CanCreate)
        {
            throw new Exception(CanCreateFromData().Error);
        }

        return CreateTypeFromXsd();
    }

    /// <summary>
    /// The walk must finish first, because MergeDuplicateTypes, CreateCustomTypes and
    /// RefreshCustomTypeReferences then run, in that order, over the entries it created.
    /// </summary>
    Beltaro.Domain.CustomType[] CreateTypeFromXsd()
    {
        ProcessElement(XmlDocument.Root);
        MergeDuplicateTypes(true);
        CreateCustomTypes();
        RefreshCustomTypeReferences();

        return customTypes.Values.ToArray();
    }

    /// <summary>
    /// Only direct element children of the given node are visited, so from the root only global
    /// elements count; elements with a simple type or no type produce nothing here.
    /// </summary>
    void ProcessElement(XElement parentElement)
    {
        IEnumerable<XElement> elements = GetChildElementsByElementName(parentElement, "element");
        foreach (XElement element in elements)
        {
            if (ElementHasComplexType(element))
            {
                ProcessElementWithComplexType(element);
            }
            else if (ElementTypeIsComplexType(element, "type"))
            {
                ProccessElementWithComplexTypeAttr(element);
            }
        }
    }

    /// <summary>
    /// The type attribute value is compared case-insensitively with every name attribute in the
    /// document, and the first complexType found goes through the name-keyed registry.
    /// </summary>
    int ProccessElementWithComplexTypeAttr(XElement element)
    {
        var complexTypeAttributeName = GetAttributeByName(element, "type").Value;

        return ProcessXsdComplexType(GetElementByNameAttr(complexTypeAttributeName, "complexType"));
    }

    int ProcessElementWithComplexType(XElement element)
    {
        var name = GetAttributeByName(element, "name").Value;
        // The registry keys on the element itself, so a second element with the same name but its
        // own inline type gets a new type.
        if (inlineComplexTypeEntriesRegistry.ContainsKey(element))
        {
            return inlineComplexTypeEntriesRegistry[element];
        }

        var complexType = CreateComplexType(name);
        // The entry is registered before the body is processed, so reaching this element again
        // resolves to the same key instead of looping.
        var entryKey = AddTypeEntry(complexType);
        inlineComplexTypeEntriesRegistry[element] = entryKey;
        // Only the first complexType child is read.
        ProcessXsdComplexType(GetChildElementsByElementName(element, "complexType").First(), complexType);


        return entryKey;
    }

    /// <summary>
    /// The first type created while types is still empty takes desiredName if one was given; every
    /// other type uses its element name, and GetUniqueName is applied in both cases.
    /// </summary>
    ComplexType CreateComplexType(string elementName)
    {
        string uniqueName = elementName;
        if (!types.Any())
        {
            uniqueName = string.IsNullOrEmpty(desiredName) ? elementName : desiredName;
        }
        
        return new ComplexType(GetUniqueName(uniqueName, string.Empty, true));
    }

    /// <summary>
    /// Extension sequences are merged into the type's sequences, and extension elements and
    /// attributes into its direct children, so a derived type lists the extension's members itself;
    /// inherited members stay reachable through BaseTypeMapping.
    /// </summary>
    void ProcessXsdComplexType(XElement complexTypeElement, ComplexType complexType)
    {
        var sequenceElements = complexTypeElement.Elements().Where(e => e.Name.LocalName == "sequence");
        var choiceElements = complexTypeElement.Elements().Where(e => e.Name.LocalName == "choice");
        var directChildElements = complexTypeElement.Elements().Where(e => e.Name.LocalName == "element" || e.Name.LocalName == "attribute");
        var complexContentExtensions = GetChildElementsByElementName(complexTypeElement, "complexContent").SelectMany(cc => GetChildElementsByElementName(cc, "extension"));

        sequenceElements = sequenceElements.Concat(complexContentExtensions.SelectMany(ext => GetChildElementsByElementName(ext, "sequence")));
        directChildElements = directChildElements
            .Concat(complexContentExtensions.SelectMany(ext => GetChildElementsByElementName(ext, "attribute")))
            .Concat(complexContentExtensions.SelectMany(ext => GetChildElementsByElementName(ext, "element")));

        // Members of sequences and choices are added before direct elements and attributes, which
        // fixes the property order.
        AddSequenceProperties(complexType, sequenceElements.Concat(choiceElements));
        AddChildProperties(complexType, directChildElements);

        // For simpleContent, the text value becomes one extra property. The extension's attributes
        // are added first, so the generated name, "Value", then "Value1", "Value2" and so on,
        // skips names already taken.
        if (IsSimpleContentType(complexTypeElement, out var baseTypeString))
        {
            var complexContent = GetChildElementsByElementName(complexTypeElement, "simpleContent").First();
            var extension = GetChildElementsByElementName(complexContent, "extension").First();
            var extensionChildProperties = GetChildElementsByElementName(extension, "attribute");
            AddChildProperties(complexType, extensionChildProperties);

            var validName = GetValidName(complexType);

            // A synthetic element carrying the name and the extension's base as its type lets
            // CreateType map the base like any declared property; for example, base xs:decimal
            // gives decimal.
            var typeElement = new XElement(XName.Get("name"),
                                        new XAttribute("name", validName),
                                        new XAttribute("type", baseTypeString));

            var typeEntryKey = CreateType(typeElement, "type");

            complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(GetValidName(complexType), string.Empty, true), AddPropertyTypeMappingEntry(typeEntryKey)));
        }
    }

    /// <summary>
    /// Nested sequence and choice groups are flattened into the same ComplexType. Each other child
    /// is added together with its immediate parent group, so that group's maxOccurs can turn the
    /// property into a list.
    /// </summary>
    void AddSequenceProperties(ComplexType complexType, IEnumerable<XElement> collectionElements)
    {
        foreach (XElement element in collectionElements)
        {
            foreach (var childEl in element.Elements())
            {
                if (childEl.Name.LocalName == "sequence" || childEl.Name.LocalName == "choice")
                {
                    AddSequenceProperties(complexType, new[] { childEl });
                }
                else
                {
                    AddProperty(complexType, element, childEl);
                }
            }
        }
    }

    void AddProperty(ComplexType complexType, XElement collectionElement, XElement propertyElement)
    {
        // maxOccurs is read from the enclosing group first, so a sequence with
        // maxOccurs="unbounded" makes every one of its members a list.
        var maxOccurancesValue = GetAttributeByName(collectionElement, "maxOccurs")?.Value;
        var propertyElName = GetAttributeByName(propertyElement, "name")?.Value;
        if (propertyElName == null)
        {
            return;
        }
        // If the group does not repeat and the member is not typed by a named complexType, the
        // member's own maxOccurs decides; for a named complexType, CreateType reads that attribute
        // itself.
        if ((maxOccurancesValue == null || maxOccurancesValue == "1") && !ElementTypeIsComplexType(propertyElement, "type"))
        {
            maxOccurancesValue = GetAttributeByName(propertyElement, "maxOccurs")?.Value;
        }

        int typeId;
        // A missing value or 1 gives a single type. "unbounded" or any other number, including 0,
        // gives a ListType wrapping the element type. Any other non-numeric value makes int.Parse
        // throw.
        if (maxOccurancesValue == null || (!maxOccurancesValue.Equals("unbounded") && int.Parse(maxOccurancesValue) == 1))
        {
            typeId = CreateType(propertyElement, "type");
        }
        else
        {
            typeId = AddTypeEntry(new ListType(CreateType(propertyElement, "type")));
        }

        complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(propertyElName, string.Empty, true), AddPropertyTypeMappingEntry(typeId)));
    }

    /// <summary>
    /// Appends 1, 2, and so on to name until the result is not in names; for example, with Value
    /// and Value1 taken it returns Value2.
    /// </summary>
    string GetValidName(IEnumerable<string> names, string name, int discriminator = 0)
    {
        string selectedName()
        {
            return (discriminator == 0 ? name : name + discriminator.ToString());
        }

        if (names.Contains(selectedName()))
        {
            return GetValidName(names, name, discriminator + 1);
        }

        return selectedName();
    }

    /// <summary>
    /// Returns the cached key for a name already seen. Otherwise it registers the entry before
    /// processing the base and body, so recursive references resolve to that same key.
    /// </summary>
    int ProcessXsdComplexType(XElement complexTypeElement)
    {
        var typeName = GetAttributeByName(complexTypeElement, "name").Value;

        if (complexTypeEntriesRegistry.ContainsKey(typeName))
        {
            return complexTypeEntriesRegistry[typeName];
        }

        var complexType = CreateComplexType(typeName);
        var entryKey = AddTypeEntry(complexType);
        complexTypeEntriesRegistry.Add(typeName, entryKey);


        if (HasBaseType(complexTypeElement, out var baseTypeName))
        {
            // The namespace prefix is stripped from the base name, so "tns:BaseOrder" looks up
            // "BaseOrder"; the base is built or fetched before this type's own properties.
            complexType.BaseTypeMapping = ProcessXsdComplexType(GetElementByNameAttr(baseTypeName.Substring(baseTypeName.IndexOf(':') + 1), "complexType"));
        }

        ProcessXsdComplexType(complexTypeElement, complexType);

        return entryKey;
    }

    bool HasBaseType(XElement complexTypeElement, out string baseTypeName)
    {
        if (GetChildElementsByElementName(complexTypeElement, "complexContent").Any())
        {
            var complexContent = GetChildElementsByElementName(complexTypeElement, "complexContent").First();
            // A complexContent without an extension (e.g. a restriction) has no base type here.
            var extension = GetChildElementsByElementName(complexContent, "extension").FirstOrDefault();
            var baseAttribute = GetAttributeByName(extension, "base");
            baseTypeName = baseAttribute?.Value;
            return baseAttribute != null;
        }

        baseTypeName = null;
        return false;
    }

    /// <summary>
    /// Accepts a null element, so chained lookups on a missing child yield an empty sequence.
    /// Matching is by local name only, ignoring the prefix, and is case-sensitive.
    /// </summary>
    IEnumerable<XElement> GetChildElementsByElementName(XElement element, string name)
    {
        if (element == null)
        {
            return Enumerable.Empty<XElement>();
        }

        return element.Elements()
                        .Where(e => e.Name.LocalName.Equals(name, StringComparison.CurrentCulture));
    }

    /// <summary>
    /// The order of checks matters: primitive names win, then an inline complexType, an inline
    /// sequence, a named complexType, and finally simpleType restrictions. Primitive results get a
    /// fresh entry on every call, while complex types come back from their registries.
    /// </summary>
    int CreateType(XElement element, string typeAttrName = "type")
    {
        if (IsString(element, typeAttrName))
        {
            return AddTypeEntry(new SimpleType(typeof(string)));
        }

        if (IsBoolean(element, typeAttrName))
        {
            return AddTypeEntry(new SimpleType(typeof(bool)));
        }

        if (IsDate(element, typeAttrName))
        {
            return AddTypeEntry(new SimpleType(typeof(DateTime)));
        }

        if (IsInteger(element, typeAttrName))
        {
            return AddTypeEntry(new SimpleType(typeof(long)));
        }

        if (IsDecimal(element, typeAttrName))
        {
            return AddTypeEntry(new SimpleType(typeof(decimal)));
        }

        if (ElementHasComplexType(element))
        {
            return ProcessElementWithComplexType(element);
        }

        // Only the first element of the first inline sequence is used as the item type.
        if (ElementHasSequence(element))
        {
            var sequence = GetChildElementsByElementName(element, "sequence").First();
            var sequenceElement = GetChildElementsByElementName(GetChildElementsByElementName(element, "sequence").First(), "element").First();
            var maxOccurs = GetAttributeByName(sequence, "maxOccurrs");
            if (maxOccurs == null || maxOccurs.Value == "0" || maxOccurs.Value == "1")
            {

                return CreateType(sequenceElement, "type");
            }

            return AddTypeEntry(new ListType(CreateType(sequenceElement, "type")));
        }

        if (ElementTypeIsComplexType(element, typeAttrName))
        {
            var complexTypeAttributeName = GetAttributeByName(element, typeAttrName).Value;

            var complexTypeElement = GetElementByNameAttr(complexTypeAttributeName, "complexType");
            var maxOccurs = GetAttributeByName(element, "maxOccurs");
            // This returns a single type only when maxOccurs is missing or at most 1; a value
            // above 1, or "unbounded", gives a list.
            if (maxOccurs == null || (maxOccurs.Value != "unbounded" && int.Parse(maxOccurs.Value) <= 1))
            {
                return ProcessXsdComplexType(complexTypeElement);
            }
            return AddTypeEntry(new ListType(ProcessXsdComplexType(complexTypeElement)));

        }

        if (ElementHasSimpleType(element))
        {
            var simpleType = GetChildElementsByElementName(element, "simpleType").FirstOrDefault();

            if (simpleType != null)
            {
                var restriction = GetChildElementsByElementName(simpleType, "restriction").FirstOrDefault();

                // Named or inline simpleTypes are mapped by the base of their restriction;
                // anything left unresolved (e.g. a list or union) falls through to string.
                if (restriction != null)
                {
                    return CreateType(restriction, "base");
                }
            }
        }

        else if (GetAttributeByName(element, typeAttrName) != null)
        {
            // Without an inline simpleType, a type attribute that names a simpleType declared
            // elsewhere in the document is resolved the same way, through its restriction base.
            var value = GetAttributeByName(element, typeAttrName).Value;

            var simpleType = GetElementByNameAttr(value, "simpleType");

            if (simpleType != null)
            {
                var restriction = GetChildElementsByElementName(simpleType, "restriction").FirstOrDefault();

                if (restriction != null)
                {
                    return CreateType(restriction, "base");
                }
            }
        }

        // Also reached for elements with no type attribute and for primitives not listed above,
        // such as xs:dateTime or xs:double, which therefore become string.
        return AddTypeEntry(new SimpleType(typeof(string)));
    }

    /// <summary>
    /// Each named child becomes one property, in document order; a child without a name attribute,
    /// either directly or through ref, is skipped.
    /// </summary>
    void AddChildProperties(ComplexType complexType, IEnumerable<XElement> childElements)
    {
        foreach (var childElement in childElements)
        {
            var propertyName = GetAttributeByName(childElement, "name")?.Value;
            if (propertyName == null)
            {
                continue;
            }

            var typeId = CreateType(childElement, "type");
            complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(propertyName, string.Empty, true), AddPropertyTypeMappingEntry(typeId)));
        }
    }

    /// <summary>
    /// Walks from the given type along BaseTypeMapping, collecting property names, and returns the
    /// first of Value, Value1, Value2 and so on that is not among them.
    /// </summary>
    string GetValidName(ComplexType complexType)
    {
        var allNames = Enumerable.Empty<string>();

        do
        {
            allNames = allNames.Concat(complexType.Properties.Select(p => p.Name));

            if (complexType.BaseTypeMapping != null)
            {
                complexType = types[complexType.BaseTypeMapping.Value] as ComplexType;
            }
        } while (complexType.BaseTypeMapping != null);

        return GetValidName(allNames, "Value");
    }

    /// <summary>
    /// Succeeds only when the simpleContent has an extension with a base attribute; a simpleContent
    /// restriction returns false, so its attributes are not read.
    /// </summary>
    bool IsSimpleContentType(XElement complexTypeElement, out string baseType)
    {
        if (GetChildElementsByElementName(complexTypeElement, "simpleContent").Any())
        {
            var complexContent = GetChildElementsByElementName(complexTypeElement, "simpleContent").First();
            var extension = GetChildElementsByElementName(complexContent, "extension").FirstOrDefault();
            var baseAttribute = GetAttributeByName(extension, "base");
            baseType = baseAttribute?.Value;
            return baseType != null;
        }

        baseType = null;
        return false;
    }

    bool ElementHasSequence(XElement element)
    {
        return GetChildElementsByElementName(element, "sequence").Any();
    }

    bool ElementHasSimpleType(XElement element)
    {
        return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("simpleType", StringComparison.InvariantCultureIgnoreCase)) != null;
    }

    /// <summary>
    /// True only if some element in the document has a name equal to the type value and is a
    /// complexType; a missing attribute is searched as an empty name.
    /// </summary>
    bool ElementTypeIsComplexType(XElement element, string typeAttrName = "type")
    {
        var complexTypeAttributeName = GetAttributeByName(element, typeAttrName)?.Value ?? string.Empty;

        return (GetElementByNameAttr(complexTypeAttributeName, "complexType") != null);
    }

    bool IsReference(XElement element)
    {
        return element.Attributes().Any(attr => attr.Name.LocalName.Equals("ref", StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// The search covers the whole document, so nested declarations with the same name also match;
    /// the first element of the requested kind in document order wins.
    /// </summary>
    XElement GetElementByNameAttr(string nameAttr, string typeAttrNames)
    {
        return GetElementByNameAttr(nameAttr).FirstOrDefault(el => el.Name.LocalName.Equals(typeAttrNames, StringComparison.InvariantCultureIgnoreCase));
    }
    IEnumerable<XElement> GetElementByNameAttr(string nameAttr)
    {
        return XmlDocument.Root.DescendantsAndSelf()
                .Where(element => GetAttributeByNameNonRecursive(element, "name") != null)
                .Where(element => GetAttributeByNameNonRecursive(element, "name").Value.Equals(nameAttr, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// SingleOrDefault throws if an element carries two attributes with the same local name in
    /// different namespaces.
    /// </summary>
    XAttribute GetAttributeByNameNonRecursive(XElement element, string attrName)
    {
        return element.Attributes().SingleOrDefault(attr => attr.Name.LocalName.Equals(attrName, StringComparison.InvariantCultureIgnoreCase));
    }

    bool IsString(XElement element, string attrName = "type")
    {
        // Only the exact prefixed name matches, for example "xs:string" when the prefix is "xs",
        // so an unprefixed type="string" is not recognised.
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:string", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    bool IsBoolean(XElement element, string attrName = "type")
    {
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:boolean", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    bool IsDate(XElement element, string attrName = "type")
    {
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:date", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    bool IsInteger(XElement element, string attrName = "type")
    {
        // Each of these integer kinds maps to long; others, such as xs:unsignedInt, are not
        // matched here.
        return new[] { "integer", "short", "byte", "int", "long" }.Any(type => GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:{type}", StringComparison.InvariantCultureIgnoreCase) ?? false);
    }

    bool IsDecimal(XElement element, string attrName = "type")
    {
        // xs:float is mapped to decimal as well.
        return new[] { "decimal", "float" }.Any(type => GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:{type}", StringComparison.InvariantCultureIgnoreCase) ?? false);
    }

    /// <summary>
    /// The local name is compared case-insensitively, so an inline complexType under any prefix
    /// counts.
    /// </summary>
    bool ElementHasComplexType(XElement element)
    {
        return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("ComplexType", StringComparison.InvariantCultureIgnoreCase)) != null;
    }

    /// <summary>
    /// If the element lacks the attribute but has a ref, the lookup moves to the element whose name
    /// equals the ref value; for example, ref="Address" reads name and type from the declaration
    /// named Address. This can chain through further refs.
    /// </summary>
    XAttribute GetAttributeByName(XElement element, string attrName)
    {
        if (element == null)
        {
            return null;
        }

        if (attrName == null)
        {
            return null;
        }

        if (!HasAttribute(element, attrName) && IsReference(element))
        {
            var refAttribute = GetAttributeByName(element, "ref")?.Value ?? string.Empty;

            return GetAttributeByName(GetElementByNameAttr(refAttribute).FirstOrDefault(), attrName);
        }

        return GetAttributeByNameNonRecursive(element, attrName);
    }

    static bool HasAttribute(XElement element, string name)
    {
        return element.Attributes().Any(attr => attr.Name.LocalName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
    }
}
