/*
 * Reads and rewrites XML string values against a type reference. Element names are matched to the
 * type's properties, and matching descends into child elements using the matched property's type.
 * GetTypePropertyReferences reports each match, and UpdateTypePropertyReference renames every
 * element matched to the old property id to the new property's name. Both re-parse Value on each
 * call with XmlResolver null, so no external resources are loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.TypePropertyHelpers
{
	class XMLTypePropertyReferenceParser : TypePropertyReferenceParser<string>
	{
		public XMLTypePropertyReferenceParser(string value, ITypeReference typeReference) : base(value, typeReference) { }

		public static bool IsXMLValue(string value)
		{
			// Only strings starting with '<' are tried; any parse exception gives false.
			if (value != null && value.StartsWith("<"))
			{
				try
				{
					new XmlDocument { XmlResolver = null }.LoadXml(value);
					return true;
				}
				catch { }
			}
			return false;
		}

		public override IEnumerable<TypePropertyReference> GetTypePropertyReferences()
		{
			var xmlDocument = new XmlDocument { XmlResolver = null };
			xmlDocument.LoadXml(Value);
			return GetPropertyPairs(xmlDocument)
				.Select(p => new TypePropertyReference(p.TypeProperty));
		}

		public override object UpdateTypePropertyReference(TypePropertyReference @new, TypePropertyReference old)
		{
			var xmlDocument = new XmlDocument { XmlResolver = null };
			xmlDocument.LoadXml(Value);
			// Parents are yielded before their descendants, so reversing replaces descendants
			// first. A parent's InnerXml copy then already holds the renamed children. ToList
			// finishes the lazy walk before the tree is changed.
			var properties = GetPropertyPairs(xmlDocument).Where(p => p.TypeProperty.Id == old.Id).Reverse().ToList();
			foreach (var property in properties)
			{
				var newElement = xmlDocument.CreateElement(@new.Name);
				// Only child content is carried over; attributes on the old element are not.
				newElement.InnerXml = property.XmlElement.InnerXml;
				property.XmlElement.ParentNode.ReplaceChild(newElement, property.XmlElement);
			}
			return xmlDocument.InnerXml;
		}

		private IEnumerable<PropertyPair> GetPropertyPairs(XmlDocument document)
		{
			return GetPropertyPairs(document.DocumentElement, TypeReference);
		}

		private static IEnumerable<PropertyPair> GetPropertyPairs(XmlElement xmlElement, ITypeReference typeReference)
		{
			foreach (var childElement in xmlElement.ChildNodes.OfType<XmlElement>())
			{
				var typeProperty = GetProperty(typeReference, childElement.Name);
				// An element with no matching property is skipped together with its whole subtree.
				if (typeProperty != null)
				{
					yield return new PropertyPair(typeProperty, childElement);
					// For a list property, each child element is an item matched against the
					// list's content type; otherwise the element's children are matched against
					// the property's type.
					if (typeProperty.TypeReference.IsList)
					{
						foreach (var propertyPair in childElement.ChildNodes.OfType<XmlElement>().SelectMany(e => GetPropertyPairs(e, typeProperty.TypeReference.GetEnumerableContentType())))
							yield return propertyPair;
					}
					else
					{
						foreach (var propertyPair in GetPropertyPairs(childElement, typeProperty.TypeReference))
							yield return propertyPair;
					}
				}
			}
		}

		private class PropertyPair
		{
			public PropertyPair(ITypeProperty typeProperty, XmlElement xmlElement)
			{
				TypeProperty = typeProperty;
				XmlElement = xmlElement;
			}

			public ITypeProperty TypeProperty { get; private set; }
			public XmlElement XmlElement { get; private set; }
		}
	}
}
