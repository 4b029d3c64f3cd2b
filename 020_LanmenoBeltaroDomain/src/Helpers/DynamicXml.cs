/*
 * Wraps an XML root element for dynamic member access. Reading x.Name returns an attribute's text,
 * a list of wrappers when several child elements share the name, a nested wrapper for a single
 * element with children, or the text of a leaf element.
 */
using System.Dynamic;
using System.Linq;
using System.Xml.Linq;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    public class DynamicXml : DynamicObject
    {
        private readonly XElement root;

        private DynamicXml(XElement root)
        {
            this.root = root;
        }

        public static DynamicXml Parse(string xmlString)
        {
            return new DynamicXml(XDocument.Parse(xmlString).Root);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;

            // Attributes take priority over child elements that have the same name.
            var attr = root.Attribute(binder.Name);
            if (attr != null)
            {
                result = attr.Value;
                return true;
            }

            var nodes = root.Elements(binder.Name);
            // Exactly one matching element falls through to the Element lookup below.
            if (nodes.Count() > 1)
            {
                result = nodes.Select(n => new DynamicXml(n)).ToList();
                return true;
            }

            var node = root.Element(binder.Name);
            if (node != null)
            {
                if (node.HasElements)
                {
                    result = new DynamicXml(node);
                }
                else
                {
                    result = node.Value;
                }

                return true;
            }

            // An unknown name still succeeds with a null result, so the binder raises no error.
            return true;
        }
    }
}
