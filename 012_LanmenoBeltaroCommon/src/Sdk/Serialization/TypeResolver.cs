/*
 * Maps types to small numeric references so serialized XML can name each type once and refer to it
 * by number. On writing, TypeReference hands out ids and WriteXml emits the table as rslv:Types
 * under the root. On reading, the XmlDocument constructor rebuilds the table from that element,
 * and CreateObject turns a reference back into a new instance. The single Hashtable is keyed by
 * assembly-qualified name when TypeReference fills it, and by id string when it is filled from
 * XML, which is the key CreateObject looks up.
 */
using System;
using System.Collections;
using System.Xml;
using Lanmeno.Beltaro.Common.SDK.Interfaces;

namespace Lanmeno.Beltaro.Common.SDK.Serialization
{
    internal class TypeResolver
    {
        private const string TYPE_NODE = "type";
        private const string NAME_ATTR = "name";
        private const string ID_ATTR = "id";
        private const string ROOT = "Types";
        private const string PREFIX = "rslv";
        private const string NAMESPACE = "Lanmeno.com/beltaro/resolver";
        
        private Hashtable hash = new Hashtable();

        internal TypeResolver()
        {
        }

        /// <summary>
        /// The document must hold an rslv:Types element somewhere below it (the .// search). Each
        /// rslv:type child must carry rslv:name and an integer rslv:id, and a repeated id makes
        /// Hashtable.Add throw.
        /// </summary>
        internal TypeResolver(XmlDocument doc, XmlNamespaceManager nsmgr)
        {
            nsmgr.AddNamespace(PREFIX, NAMESPACE);

            XmlElement root = (XmlElement)(doc.SelectSingleNode(".//" + PREFIX + ":" + ROOT, nsmgr));
            XmlNodeList nodes = root.SelectNodes(PREFIX + ":" + TYPE_NODE, nsmgr);
            foreach (XmlElement xmlTypeNode in nodes)
            {
                XmlAttribute idAttr = xmlTypeNode.Attributes[PREFIX + ":" + ID_ATTR];
                TypeItem item = new TypeItem(xmlTypeNode.Attributes[PREFIX + ":" + NAME_ATTR].Value, Int32.Parse(idAttr.Value));
                hash.Add(item.ID.ToString(), item);
            }
        }

        /// <summary>
        /// Ids count up from 1 in order of first use: the first distinct type gets "1", a second
        /// gets "2", and later values of either type reuse their id. The value must not be null
        /// because its runtime type is read.
        /// </summary>
        public string TypeReference (object value)
        {
            string name = value.GetType().AssemblyQualifiedName;
            if (hash.ContainsKey(name))
            {
                return ((TypeItem) hash[name]).ID.ToString();
            }
            else
            {
                TypeItem item = new TypeItem(name, hash.Count + 1);
                hash.Add(name, item);
                return item.ID.ToString();
            }
        }

        /// <summary>
        /// An unknown id gives null from the Hashtable indexer, which is turned into an exception
        /// naming the reference.
        /// </summary>
        public object CreateObject (string typeReference)
        {
            TypeItem item = (TypeItem) hash[typeReference];
            if (item == null)
            {
                throw new Exception("Resolver: Unknown type reference " + typeReference);
            }
            return item.CreateObject();
        }

        /// <summary>
        /// Any Types element already under root is removed first, so repeated calls (Write and
        /// ToString both make one) leave a single table holding every id handed out so far.
        /// Hashtable order is arbitrary, which does no harm because each entry carries its own id.
        /// </summary>
        public void WriteXml (XmlElement root)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(root.OwnerDocument.NameTable);
            nsmgr.AddNamespace(PREFIX, NAMESPACE);
            
            XmlElement typesNode = (XmlElement) (root.SelectSingleNode(PREFIX + ":" + ROOT, nsmgr));
            if (typesNode != null)
            {
                typesNode.ParentNode.RemoveChild(typesNode);
            }

            XmlElement element = root.OwnerDocument.CreateElement(PREFIX, ROOT, NAMESPACE);
            root.AppendChild(element);

            foreach (TypeItem  item in hash.Values)
            {
                XmlElement node = element.OwnerDocument.CreateElement(PREFIX, TYPE_NODE, NAMESPACE);
                element.AppendChild(node);

                XmlAttribute attr = element.OwnerDocument.CreateAttribute(PREFIX, NAME_ATTR, NAMESPACE);
                attr.Value = item.TypeName;
                node.Attributes.Append(attr);

                attr = element.OwnerDocument.CreateAttribute(PREFIX, ID_ATTR, NAMESPACE);
                attr.Value = item.ID.ToString();
                node.Attributes.Append(attr);
            }
        }

        internal class TypeItem
        {
            private string typeName = "";
            private int id;
            private Type type;
            
            internal TypeItem (string typeName, int id)
            {
                this.typeName = typeName;
                this.id = id;
            }

            public string TypeName
            {
                get
                {
                    return typeName;
                }
            }

            public int ID
            {
                get
                {
                    return id;
                }
            }
            
            /// <summary>
            /// Only enums and IXmlable implementers pass the check, and the resolved Type is cached
            /// after the first call. For an enum, Activator returns its zero value, and the caller
            /// replaces it by parsing the element text.
            /// </summary>
            public object CreateObject ()
            {
                if (null == type)
                {
                    Type resolved = TypeItem.GetTypeFromName(typeName);
                    if (!resolved.IsEnum && !typeof(IXmlable).IsAssignableFrom(resolved))
                    {
                        throw new Exception(String.Format("Type [{0}] does not support IXmlable interface.", typeName));
                    }
                    type = resolved;
                }
                return Activator.CreateInstance(type);
            }
            
            private static Type GetTypeFromName (string typeName)
            {
                // Any exception from Type.GetType is folded into null so the next attempt still
                // runs.
                Func<string, Type> resolveType = (name) =>
                {
                    try
                    {
                        return Type.GetType(name, false);
                    }
                    catch
                    {
                        return null;
                    }
                };

                // Try to resolve the assembly qualified type name
                var type = resolveType(typeName);
                if (type != null)
                    return type;

                // Try to resolve the type name without the file version and public key token (to allow
                // deserialization of types which exist in different versions of the same assembly)
                var parts = typeName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A name such as "Ns.Type, Asm, Version=..., Culture=..., PublicKeyToken=..."
                // splits into exactly five parts, and the retry keeps only the type and assembly
                // names.
                if (parts.Length == 5)
                {
                    type = resolveType($"{parts[0]}, {parts[1]}");
                    if (type != null)
                        return type;
                }

                // If neither of these options worked, throw an exception
                throw new Exception(String.Format("Cannot load type from name [{0}].", typeName));
            }
        }
    }
}
