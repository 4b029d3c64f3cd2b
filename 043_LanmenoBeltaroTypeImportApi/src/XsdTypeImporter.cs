/*
 * Turns an XSD schema held as a string into CustomType definitions by walking the parsed XML tree.
 * CreateFromData checks the data with GetImportInfo, then ProcessElement visits the root's direct
 * element children that carry or reference a complexType. The ProcessXsdComplexType overloads turn
 * each complex type into a ComplexType whose properties point, through
 * AddPropertyTypeMappingEntry, at entries that CreateType builds. CreateType maps built-in XSD
 * primitives to .NET types, recurses into inline, named and restricted types, wraps repeating
 * elements in ListType, and falls back to string. Two registries remember the entry index of each
 * complex type already built, and the parsed document and XSD prefix are cached, all for the
 * lifetime of the instance.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api;

/// <summary>
/// Represents a utility class for importing XML schema definition (XSD) files and generating type definitions based on the schema.
/// </summary>
internal class XsdTypeImporter : TypeImporter
{
    /// <summary>
    /// Maps a named complexType's name attribute to its type entry index, compared with the
    /// dictionary's default case-sensitive comparer, so each named type is built once and recursive
    /// references resolve to the same entry.
    /// </summary>
    private readonly Dictionary<string, int> complexTypeEntriesRegistry = new();
    /// <summary>
    /// Keyed by XElement identity rather than name, so two inline complex types under same-named
    /// elements stay separate entries.
    /// </summary>
    private readonly Dictionary<XElement, int> inlineComplexTypeEntriesRegistry = new();
    /// <summary>
    /// Parsed document cache; filled on the first XmlDocument access after validation passes.
    /// </summary>
    private XDocument? xmlDocument;
    /// <summary>
    /// Cached XSD namespace prefix, found once and reused by every primitive-type check.
    /// </summary>
    private string? attributeName;

    /// <summary>
    /// Initializes a new instance of the <see cref="XsdTypeImporter" /> class.
    /// </summary>
    /// <param name="desiredName">The desired class name - defaults to the top level element name in the schema.</param>
    /// <param name="data">The raw string containing the types to import</param>
    /// <param name="getUniqueName">A function to make names unique in the context they are being used.</param>
    public XsdTypeImporter(string desiredName, string data, Func<string, bool, string> getUniqueName)
        : base(desiredName, data, getUniqueName)
    {
    }

    /// <summary>
    /// GetImportInfo, and so the schema check, runs on every access; the parse happens once. When
    /// the data is not a valid schema this yields null, so the null-forgiving uses elsewhere assume
    /// validation already passed.
    /// </summary>
    private XDocument? XmlDocument => GetImportInfo().CanCreate
        ? xmlDocument ??= XDocument.Parse(data)
        : null;

    private string NamespaceIdentifier
    {
        get
        {
            if (attributeName == null)
            {
                // Searches every attribute in the document for the XSD namespace URI; a
                // declaration such as xmlns:xsd with that value gives the prefix "xsd".
                var attribute = XmlDocument!.Root!
                    .DescendantsAndSelf()
                    .Attributes()
                    .FirstOrDefault(attr => attr.Value.Equals("http://www.w3.org/2001/XMLSchema"));

                // Without any such declaration the prefix defaults to "xs", so types are matched
                // as "xs:string", "xs:int" and so on.
                attributeName = attribute?.Name.LocalName ?? "xs";
            }

            return attributeName;
        }
    }

    /// <inheritdoc />
    public override ImportInfo GetImportInfo()
    {
        // Validity is decided by XmlHelpers.IsValidXmlSchema on the raw string; the message below
        // is the error CreateFromData throws.
        if (!XmlHelpers.IsValidXmlSchema(data))
        {
            return ImportInfo.ForError("Data is not a Well formed XSD");
        }

        return ImportInfo.ForDataType(DataType.Xml);
    }

    /// <inheritdoc />
    public override CustomType[] CreateFromData()
    {
        if (!GetImportInfo().CanCreate)
        {
            // The failure surfaces as a plain Exception carrying the ImportInfo error text.
            throw new Exception(GetImportInfo().Error);
        }

        return CreateTypeFromXsd();
    }

    private CustomType[] CreateTypeFromXsd()
    {
        // Type entries are created during this walk; the three base-class steps that follow run
        // only after every reachable type has been registered.
        ProcessElement(XmlDocument!.Root!);
        MergeDuplicateTypes(true);
        CreateCustomTypes();
        RefreshCustomTypeReferences();
        return customTypes.Values.ToArray();
    }

    private void ProcessElement(XElement parentElement)
    {
        // Only direct children named element are visited; top-level elements of a simple type
        // produce no type here.
        var elements = GetChildElementsByElementName(parentElement, "element");
        foreach (var element in elements)
        {
            // An inline complexType is tested first, so an element with both an inline definition
            // and a type attribute follows the inline one.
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

    private int ProccessElementWithComplexTypeAttr(XElement element)
    {
        // The type value is matched as written against name attributes, the same lookup
        // ElementTypeIsComplexType already succeeded with, so the complexType is found.
        var elementTypeName = GetAttributeByName(element, "type").Value;
        var complexTypeElement = GetElementByNameAttr(elementTypeName, "complexType");
        return ProcessXsdComplexType(complexTypeElement);
    }

    private int ProcessElementWithComplexType(XElement element)
    {
        var complexTypeName = GetAttributeByName(element, "name").Value;
        // The element itself is registered before the inner complexType is walked, so reaching the
        // same element again reuses this index; another element of the same name gets its own type.
        if (inlineComplexTypeEntriesRegistry.ContainsKey(element))
        {
            return inlineComplexTypeEntriesRegistry[element];
        }

        var complexType = CreateComplexType(complexTypeName);
        var index = AddTypeEntry(complexType);
        inlineComplexTypeEntriesRegistry[element] = index;
        // First relies on the ElementHasComplexType check made by each caller before reaching this
        // method.
        var childComplexTypeElement = GetChildElementsByElementName(element, "complexType").First();
        ProcessXsdComplexType(childComplexTypeElement, complexType);
        return index;
    }

    private ComplexType CreateComplexType(string elementName)
    {
        var desiredTypeName = elementName;

        // Only the very first type entry can take desiredName; for example desiredName "Order"
        // with root element "purchaseOrder" names the first type "Order", while later nested types
        // keep their element names before GetUniqueName adjusts them.
        if (!types.Any())
        {
            desiredTypeName = string.IsNullOrEmpty(desiredName)
                ? elementName
                : desiredName;
        }

        return new ComplexType(GetUniqueName(desiredTypeName, string.Empty, true));
    }

    private void ProcessXsdComplexType(XElement complexTypeElement, ComplexType complexType)
    {
        // Sequences and choices are gathered separately from direct element and attribute children
        // because their elements carry maxOccurs handling in AddProperty.
        var sequenceElements = complexTypeElement
            .Elements()
            .Where(e => e.Name.LocalName == "sequence");

        var choiceElements = complexTypeElement
            .Elements()
            .Where(e => e.Name.LocalName == "choice");

        var childElements = complexTypeElement
            .Elements()
            .Where(e => e.Name.LocalName == "element" || e.Name.LocalName == "attribute");

        var complexContents = GetChildElementsByElementName(complexTypeElement, "complexContent");

        // For complexContent/extension, the extension's sequences, attributes and elements are
        // folded into this type's own lists; the base type itself is linked by the other
        // ProcessXsdComplexType overload.
        var extensionElements = complexContents
            .SelectMany(cc => GetChildElementsByElementName(cc, "extension"));

        sequenceElements = sequenceElements.Concat(extensionElements.SelectMany(ext => GetChildElementsByElementName(ext, "sequence")));
        childElements = childElements.Concat(extensionElements.SelectMany(ext => GetChildElementsByElementName(ext, "attribute"))
            .Concat(extensionElements.SelectMany(ext => GetChildElementsByElementName(ext, "element"))));

        // Sequence and choice properties are added before direct children, which fixes the
        // property order of the resulting type.
        AddSequenceProperties(complexType, sequenceElements.Concat(choiceElements));
        AddChildProperties(complexType, childElements);

        // For simpleContent the element carries text plus attributes: the extension's attributes
        // become properties, and the text becomes one extra property typed from the base.
        if (IsSimpleContentType(complexTypeElement, out var baseType))
        {
            var simpleContentElement = GetChildElementsByElementName(complexTypeElement, "simpleContent").First();
            var extensionElement = GetChildElementsByElementName(simpleContentElement, "extension").First();
            var attributeElements = GetChildElementsByElementName(extensionElement, "attribute");

            AddChildProperties(complexType, attributeElements);

            // GetValidName picks "Value", or "Value1", "Value2" and so on if those names are
            // already taken among the collected property names.
            var newSimpleTypeName = GetValidName(complexType);
            // A synthetic element with name and type attributes lets CreateType map the
            // simpleContent base; for base "xs:decimal" this yields a decimal SimpleType.
            var newSimpleTypeElement = new XElement(
                XName.Get("name"),
                new XAttribute("name", newSimpleTypeName),
                new XAttribute("type", baseType));

            var newSimpleTypeMapping = CreateType(newSimpleTypeElement, "type");

            complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(GetValidName(complexType), string.Empty, true), AddPropertyTypeMappingEntry(newSimpleTypeMapping)));
        }
    }

    private void AddSequenceProperties(ComplexType complexType, IEnumerable<XElement> collectionElements)
    {
        foreach (var collectionElement in collectionElements)
        {
            // Children other than element, sequence or choice fall through the switch and add
            // nothing.
            var childElements = collectionElement.Elements();

            foreach (var childElement in childElements)
            {
                switch (childElement.Name.LocalName)
                {
                    case "sequence":
                    case "choice":
                        {
                            // The nested group is passed as its own collection, so its maxOccurs,
                            // not the outer one, governs its elements.
                            AddSequenceProperties(complexType, [childElement]);
                            break;
                        }

                    case "element":
                        {
                            AddProperty(complexType, collectionElement, childElement);
                            break;
                        }
                }
            }
        }
    }

    private void AddProperty(ComplexType complexType, XElement collectionElement, XElement propertyElement)
    {
        // Read through GetAttributeByName, so a sequence or element using ref takes attributes
        // from the referenced declaration.
        var maxOccurs = GetAttributeByName(collectionElement, "maxOccurs")?.Value;
        if ((maxOccurs == null || maxOccurs == "1") && !ElementTypeIsComplexType(propertyElement))
        {
            maxOccurs = GetAttributeByName(propertyElement, "maxOccurs")?.Value ?? maxOccurs;
        }

        // A ref element without its own name takes the referenced element's name; an element with
        // neither is skipped.
        var propertyName = GetAttributeByName(propertyElement, "name")?.Value;
        if (propertyName == null)
        {
            return;
        }

        int index;
        // maxOccurs is read from the enclosing sequence or choice. When that is missing or "1", the
        // element's own value is used, except for elements of a named complex type, which CreateType
        // wraps itself. A
        // missing value or "1" gives a single property. "unbounded" or any other number, including
        // "0", gives a list. A non-numeric value other than "unbounded" makes int.Parse throw.
        if (maxOccurs == null || (!maxOccurs.Equals("unbounded") && int.Parse(maxOccurs) == 1))
        {
            index = CreateType(propertyElement);
        }
        else
        {
            // Example: a sequence with maxOccurs="unbounded" holding element item of type
            // xs:string gives a ListType entry wrapping a string entry.
            index = AddTypeEntry(new ListType(CreateType(propertyElement)));
        }

        complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(propertyName, string.Empty, true), AddPropertyTypeMappingEntry(index)));
    }

    private string GetValidName(IEnumerable<string> names, string name, int discriminator = 0)
    {
        // Discriminator 0 yields the bare name, so the first candidate is the name itself.
        string GenerateNameWithDiscriminator() => discriminator == 0 ? name : name + discriminator;
        // Each taken candidate recurses with the next number; names {"Value","Value1"} give
        // "Value2".
        return names.Contains(GenerateNameWithDiscriminator())
            ? GetValidName(names, name, discriminator + 1)
            : GenerateNameWithDiscriminator();
    }

    private int ProcessXsdComplexType(XElement complexTypeElement)
    {
        // The name attribute is required here; callers reach this overload only with elements
        // found by name lookup.
        var complexTypeName = GetAttributeByName(complexTypeElement, "name").Value;

        if (complexTypeEntriesRegistry.ContainsKey(complexTypeName))
        {
            return complexTypeEntriesRegistry[complexTypeName];
        }

        var complexType = CreateComplexType(complexTypeName);
        // The entry is registered before the base and body are walked, so a type that refers to
        // itself, directly or through its base, gets this index back instead of recursing
        // endlessly.
        var index = AddTypeEntry(complexType);
        complexTypeEntriesRegistry.Add(complexTypeName, index);

        if (HasBaseType(complexTypeElement, out var baseTypeName))
        {
            // A prefixed base such as "tns:Base" is cut to "Base" before the name lookup; the base
            // is processed before this type's own body.
            var baseTypeElement = GetElementByNameAttr(baseTypeName.Substring(baseTypeName.IndexOf(':') + 1), "complexType");
            complexType.BaseTypeMapping = ProcessXsdComplexType(baseTypeElement);
        }

        ProcessXsdComplexType(complexTypeElement, complexType);
        return index;
    }

    private bool HasBaseType(XElement complexTypeElement, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? baseTypeName)
    {
        var complexContentExists = GetChildElementsByElementName(complexTypeElement, "complexContent").Any();

        if (complexContentExists)
        {
            var complexContentElement = GetChildElementsByElementName(complexTypeElement, "complexContent").First();
            // complexContent holding a restriction instead of an extension has no extension here;
            // GetAttributeByName then receives null and the method reports no base.
            var extensionElementExists = GetChildElementsByElementName(complexContentElement, "extension").FirstOrDefault();
            var baseTypeAttribute = GetAttributeByName(extensionElementExists, "base");
            baseTypeName = baseTypeAttribute?.Value;
            return baseTypeAttribute != null;
        }

        baseTypeName = null;
        return false;
    }

    private IEnumerable<XElement> GetChildElementsByElementName(XElement? element, string name)
    {
        // Matches direct children only, by local name so any prefix is ignored, with a
        // case-sensitive culture comparison; a null parent gives an empty sequence.
        return element == null
            ? Enumerable.Empty<XElement>()
            : element.Elements().Where(e =>
            {
                return e.Name.LocalName.Equals(name, StringComparison.CurrentCulture);
            });
    }

    private int CreateType(
        XElement element,
        string typeAttrName = "type")
    {
        // Built-in primitives are checked first, so an element typed "xs:int" becomes a long entry
        // even if the document also declares something with that name.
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

        // An inline complexType is handled before any sequence check, reusing the same per-element
        // registry as top-level elements.
        if (ElementHasComplexType(element))
        {
            return ProcessElementWithComplexType(element);
        }

        if (ElementHasSequence(element))
        {
            // Only the sequence's first element decides the type; missing, "0" or "1" maxOccurs
            // gives that element's type directly, any other value a list of it.
            var sequence = GetChildElementsByElementName(element, "sequence").First();
            var childElement = GetChildElementsByElementName(GetChildElementsByElementName(element, "sequence").First(), "element").First();
            var maxOccursAttribute = GetAttributeByName(sequence, "maxOccurs");
            if (maxOccursAttribute == null || maxOccursAttribute.Value == "0" || maxOccursAttribute.Value == "1")
            {
                return CreateType(childElement!);
            }

            return AddTypeEntry(new ListType(CreateType(childElement!)));
        }

        if (ElementTypeIsComplexType(element, typeAttrName))
        {
            var elementTypeName = GetAttributeByName(element, typeAttrName).Value;
            var complexType = GetElementByNameAttr(elementTypeName, "complexType");
            // Elements of a named complex type are wrapped here, because AddProperty leaves their
            // own maxOccurs to this branch: missing or at most 1 gives the type, "unbounded" or a
            // larger number a list; a non-numeric value makes int.Parse throw.
            var maxOccursAttribute = GetAttributeByName(element, "maxOccurs");
            if (maxOccursAttribute == null ||
                (maxOccursAttribute.Value != "unbounded" && int.Parse(maxOccursAttribute.Value) <= 1))
            {
                return ProcessXsdComplexType(complexType);
            }

            return AddTypeEntry(new ListType(ProcessXsdComplexType(complexType)));
        }

        // Restrictions recurse with "base" as the attribute to read, so restriction
        // base="xs:integer" maps to long the same way a type attribute would.
        if (ElementHasSimpleType(element))
        {
            var simpleTypeElement = GetChildElementsByElementName(element, "simpleType").FirstOrDefault();
            if (simpleTypeElement != null)
            {
                var restrictionElements = GetChildElementsByElementName(simpleTypeElement, "restriction").FirstOrDefault();
                if (restrictionElements != null)
                    return CreateType(restrictionElements, "base");
            }
        }
        else if (GetAttributeByName(element, typeAttrName) != null)
        {
            // A type attribute naming a simpleType declared elsewhere in the document is resolved
            // through that declaration's restriction.
            var elementTypeName = GetAttributeByName(element, typeAttrName).Value;
            var simpleType = GetElementByNameAttr(elementTypeName, "simpleType");
            if (simpleType != null)
            {
                var restrictionElements = GetChildElementsByElementName(simpleType, "restriction").FirstOrDefault();
                if (restrictionElements != null)
                    return CreateType(restrictionElements, "base");
            }
        }

        // Anything unmatched becomes string; for instance "xs:dateTime" fails the exact ":date"
        // comparison and ends here.
        return AddTypeEntry(new SimpleType(typeof(string)));
    }

    private void AddChildProperties(ComplexType complexType, IEnumerable<XElement> childElements)
    {
        foreach (var childElement in childElements)
        {
            // Used for attributes and direct child elements; these take no maxOccurs from a group,
            // and unnamed ones are skipped.
            var propertyName = GetAttributeByName(childElement, "name")?.Value;
            if (propertyName == null)
            {
                continue;
            }

            var index = CreateType(childElement);
            complexType.Properties.Add(new ComplexTypeProperty(GetUniqueName(propertyName, string.Empty, true), AddPropertyTypeMappingEntry(index)));
        }
    }

    private string GetValidName(ComplexType complexType)
    {
        // Gathers property names starting with the type's own, then follows BaseTypeMapping into
        // the types list, so the generated value property avoids names found along the base chain.
        IEnumerable<string?> propertyNames = Enumerable.Empty<string?>();

        do
        {
            propertyNames = propertyNames.Concat(complexType.Properties.Select(p => p.Name));
            if (complexType.BaseTypeMapping != null)
            {
                complexType = (ComplexType)types[(int)complexType.BaseTypeMapping];
            }
        }
        while (complexType.BaseTypeMapping != null);

        return GetValidName(propertyNames!, "Value");
    }

    private bool IsSimpleContentType(XElement complexTypeElement, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? baseType)
    {
        var simpleContentExists = GetChildElementsByElementName(complexTypeElement, "simpleContent").Any();

        if (simpleContentExists)
        {
            var simpleContentElement = GetChildElementsByElementName(complexTypeElement, "simpleContent").First();
            // First throws when simpleContent holds no extension, for example only a restriction.
            var extensionElement = GetChildElementsByElementName(simpleContentElement, "extension").First();
            var baseTypeAttribute = GetAttributeByName(extensionElement, "base");
            baseType = baseTypeAttribute?.Value;
            return baseType != null;
        }

        baseType = null;
        return false;
    }

    private bool ElementHasSequence(XElement element)
    {
        return GetChildElementsByElementName(element, "sequence").Any();
    }

    private static bool ElementHasSimpleType(XElement element)
    {
        // Unlike GetChildElementsByElementName, this check ignores case.
        return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("simpleType", StringComparison.InvariantCultureIgnoreCase)) != null;
    }

    private bool ElementTypeIsComplexType(XElement element, string typeAttrName = "type")
    {
        // A missing type attribute falls back to an empty name for the lookup.
        var elementTypeName = GetAttributeByName(element, typeAttrName)?.Value ?? string.Empty;
        return GetElementByNameAttr(elementTypeName, "complexType") != null;
    }

    private bool IsReference(XElement element)
    {
        return element.Attributes()
            .Any(attr => attr.Name.LocalName.Equals("ref", StringComparison.InvariantCultureIgnoreCase));
    }

    private XElement? GetElementByNameAttr(string nameAttr, string typeAttrNames)
    {
        // Returns the first element in document order whose local name matches the kind, so a
        // complexType and an element sharing one name attribute are told apart.
        return GetElementByNameAttr(nameAttr)
            .FirstOrDefault(el => el.Name.LocalName.Equals(typeAttrNames, StringComparison.InvariantCultureIgnoreCase));
    }

    private IEnumerable<XElement> GetElementByNameAttr(string nameAttr)
    {
        // Searches the whole document, nested declarations included, comparing name attributes
        // without regard to case.
        return XmlDocument!.Root!.DescendantsAndSelf().Where(element =>
        {
            var nameAttribute = GetAttributeByNameNonRecursive(element, "name");
            return nameAttribute != null && nameAttribute.Value.Equals(nameAttr, StringComparison.InvariantCultureIgnoreCase);
        });
    }

    private XAttribute? GetAttributeByNameNonRecursive(XElement element, string attrName)
    {
        // SingleOrDefault throws if an element has two attributes with the same local name in
        // different namespaces.
        return element.Attributes().SingleOrDefault(attr => attr.Name.LocalName.Equals(attrName, StringComparison.InvariantCultureIgnoreCase));
    }

    private bool IsString(XElement element, string attrName = "type")
    {
        // The whole value must equal the prefix plus "string", ignoring case; unprefixed or
        // differently prefixed values do not match.
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:string", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    private bool IsBoolean(XElement element, string attrName = "type")
    {
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:boolean", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    private bool IsDate(XElement element, string attrName = "type")
    {
        return GetAttributeByName(element, attrName)?.Value?.Equals($"{NamespaceIdentifier}:date", StringComparison.InvariantCultureIgnoreCase) ?? false;
    }

    private bool IsInteger(XElement element, string attrName = "type")
    {
        // short, byte, int and long all map to long, together with integer.
        return new[] { $"{NamespaceIdentifier}:integer", $"{NamespaceIdentifier}:short", $"{NamespaceIdentifier}:byte", $"{NamespaceIdentifier}:int", $"{NamespaceIdentifier}:long" }.Any(type =>
        {
            return GetAttributeByName(element, attrName)?.Value?.Equals(type, StringComparison.InvariantCultureIgnoreCase) ?? false;
        });
    }

    private bool IsDecimal(XElement element, string attrName = "type")
    {
        // Both decimal and float map to decimal.
        return new[] { $"{NamespaceIdentifier}:decimal", $"{NamespaceIdentifier}:float" }.Any(type =>
        {
            return GetAttributeByName(element, attrName)?.Value?.Equals(type, StringComparison.InvariantCultureIgnoreCase) ?? false;
        });
    }

    private bool ElementHasComplexType(XElement element)
    {
        // Matches a direct child whose local name is complexType in any case.
        return element.Elements().FirstOrDefault(e => e.Name.LocalName.Equals("ComplexType", StringComparison.InvariantCultureIgnoreCase)) != null;
    }

    private XAttribute? GetAttributeByName(XElement? element, string attrName)
    {
        if (element == null)
        {
            return null;
        }

        if (attrName == null)
        {
            return null;
        }

        // When the attribute is absent but a ref is present, the lookup moves to the referenced
        // declaration; e.g. element ref="item" reads name and type from the element named "item",
        // following further refs recursively.
        if (!HasAttribute(element, attrName) && IsReference(element))
        {
            var elementReferenceName = GetAttributeByName(element, "ref")?.Value ?? string.Empty;
            var referencedElement = GetElementByNameAttr(elementReferenceName).FirstOrDefault();
            return GetAttributeByName(referencedElement, attrName);
        }

        return GetAttributeByNameNonRecursive(element, attrName);
    }

    private static bool HasAttribute(XElement element, string name)
    {
        // Compares local names ignoring case, consistent with GetAttributeByNameNonRecursive.
        return element.Attributes().Any(attr => attr.Name.LocalName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
    }
}
