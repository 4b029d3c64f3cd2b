/*
 * Serializes values to XML and back. XmlInfoWriter and XmlInfoReader each own one XmlDocument and
 * one TypeResolver. For every Save or Load they wrap the document's first child in an XmlInfo,
 * which walks the tree with a current node and a stack. AddValue writes one element per value,
 * tagged with a type attribute, and recurses into arrays and IXmlable objects, whose Save calls
 * back into the same XmlInfo. GetValue and the typed getters read those elements back, handing
 * IXmlable.Load the XmlInfo positioned on the object's element.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Reflection;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using System.Xml.Linq;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Interfaces;

namespace Lanmeno.Beltaro.Common.SDK.Serialization
{
	/// <summary>
	/// Every Save adds under the same root element and shares one resolver, so type ids accumulate
	/// across calls.
	/// </summary>
	public class XmlInfoWriter
	{
        private XmlDocument doc;
        private XmlElement rootNode;
        private TypeResolver resolver;
        private string root = "";

        public XmlInfoWriter (string root)
        {
            this.root = root;
            doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            rootNode = doc.CreateElement(root);
            doc.AppendChild(rootNode);
            resolver = new TypeResolver();
        }

        public void Save (string name, object value, string ns)
        {
            // The "zzz" prefix only names ns for XPath lookups; elements are created without a
            // prefix, so matching on read goes by namespace.
            XmlInfo xi = new XmlInfo(doc.FirstChild, "zzz", ns, resolver);
            xi.AddValue(name, value);
        }

        public void Write (Stream stream)
        {
            this.WriteResolverData();
            // UTF8Encoding(false) writes no byte order mark. The writer is flushed but not closed,
            // so the stream stays with the caller.
            XmlWriter writer = new XmlTextWriter(stream, new global::System.Text.UTF8Encoding(false));
            doc.WriteTo(writer);
            writer.Flush();
        }
		
        public override string ToString ()
        {
            this.WriteResolverData();
            return doc.OuterXml;
		}

        private void WriteResolverData ()
        {
            resolver.WriteXml(rootNode);
        }
    }

	public class XmlInfoReader
	{
		private XmlDocument doc;
        private TypeResolver resolver;
		
		/// <summary>
		/// Each constructor loads the XML first and then builds the resolver, which requires the
		/// rslv:Types table written by XmlInfoWriter.
		/// </summary>
		public XmlInfoReader(string xml)
		{
			this.Document.LoadXml(xml);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(Document.NameTable);
            resolver = new TypeResolver(this.Document, nsmgr);
		}

        public XmlInfoReader(XDocument lsoFile)
        {
            using (XmlReader reader = lsoFile.CreateReader())
            {
                this.Document.Load(reader);
            }
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(Document.NameTable);
            resolver = new TypeResolver(this.Document, nsmgr);
        }

        public XmlInfoReader(Stream fileStream)
        {
            this.Document.Load(fileStream);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(Document.NameTable);
            resolver = new TypeResolver(this.Document, nsmgr);
        }

		/// <summary>
		/// Created on first use by whichever constructor loads first. A null XmlResolver stops the
		/// document from fetching external resources while loading.
		/// </summary>
		private XmlDocument Document
		{
			get
			{
				if (doc == null)
				{
					doc = new XmlDocument();
					doc.PreserveWhitespace = true;
					doc.XmlResolver = null;
				}
				return doc;
			}
		}
		
		/// <summary>
		/// Starts at the document's first child and reads the child named name in namespace ns.
		/// </summary>
		public object Load(string name, string ns)
		{
            XmlInfo xi = new XmlInfo(doc.FirstChild, "zzz", ns, resolver);
            return xi.GetValue(name);
		}
	}

	internal class XmlInfo : IXmlInfo
	{
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
        private const string PREFIX = "dlp";
		private const string TYPE_ATTR = "type";
		private const string ASSEMBLY_ATTR = "assembly";
		private const string TYPEREF_ATTR = "typeRef";
		private const string ARRTYPE_ATTR = "arrayType";

		/// <summary>
		/// New elements and lookups go to currentNode. nodeStack holds the outer nodes while an
		/// array or object is written or read, and every push is paired with a pop in a finally.
		/// </summary>
		private XmlNode currentNode;
		private Stack nodeStack = new Stack();
		private string elementNS = "";
		private string elementPrefix = "";
		private XmlNamespaceManager nsmgr;
        /// <summary>
        /// Selects which of the two properties namespaces GetNameSpace returns; only the
        /// constructor sets it.
        /// </summary>
        private bool lanmeno = true;

        private TypeResolver resolver;
		
		public XmlInfo(XmlNode node, string prefix, string ns)
		{
			currentNode = node;
			elementNS = ns;
			elementPrefix = prefix;

            // For backward compatibility with old .dlp files, check the namespace to see
            // which properties namespace the file uses
            nsmgr = new XmlNamespaceManager(node.OwnerDocument.NameTable);
            // Tests whether the namespace URI of the document's first grandchild contains
            // "Lanmen", the six characters of the default properties namespace from index 4. This
            // works only because lanmeno is still true here. With no grandchild, as on the
            // writer's first Save, the default namespace stays.
            if (node.OwnerDocument.FirstChild != null && node.OwnerDocument.FirstChild.FirstChild != null)
            {
                lanmeno = node.OwnerDocument.FirstChild.FirstChild.NamespaceURI.Contains(this.GetNameSpace().Substring(4, 6));
            }
			// Runs after the namespace choice so the dlp prefix maps to the namespace actually
			// chosen.
			AddNameSpace();
		}

        public XmlInfo(XmlNode node, string prefix, string ns, TypeResolver resolver)
            : this(node, prefix, ns)
		{
			this.resolver = resolver;
		}

		private void SetCurrentNode(XmlNode node)
		{
			nodeStack.Push(currentNode);
			currentNode = node;
		}
		
		private void GetPreviousNode()
		{
			currentNode = nodeStack.Pop() as XmlNode;
		}

		private void AddNameSpace()
		{
			nsmgr.AddNamespace(PREFIX, this.GetNameSpace());
			nsmgr.AddNamespace(elementPrefix, elementNS);
		}

		private string GetNameSpace()
		{
            if (lanmeno)
            {
                return "www.Lanmeno.com/beltaro/properties";
            }
            else
            {
                return "www.ixremex.com/beltaro/properties";
            }
		}		
	
		#region IXmlInfo

		/// <summary>
		/// Picks the element form by runtime type: null gives an "Empty" node, value types and
		/// strings become text, arrays and IXmlable objects become nested elements, and anything
		/// else throws. Example: AddValue("Count", 5) appends a Count element with type "Int32" and
		/// text "5".
		/// </summary>
		public void AddValue(string name, object value) 
	    {
			if (value == null) 
			{
				this.CreatePropertyNode(name, TypeCode.Empty.ToString());
			}
			else if (value.GetType().IsValueType || value is String)
			{
				if (value.GetType().IsEnum)
				{
                    // Without a resolver, the enum's full name and assembly go on the element and
                    // are read back by GetValue's default case. With a resolver, the type is
                    // "Object" plus a typeRef id, read back through the resolver.
                    if (resolver == null)
                    {
                        XmlElement node = this.CreatePropertyNode(name, value.GetType().FullName);
                        XmlText text = currentNode.OwnerDocument.CreateTextNode(value.ToString());
                        node.AppendChild(text);

                        XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(ASSEMBLY_ATTR, GetNameSpace());
                        attr.Value = value.GetType().Assembly.FullName;
                        node.Attributes.Append(attr);
                    }
                    else
                    {
                        XmlElement node = this.CreatePropertyNode(name, "Object");
                        XmlText text = currentNode.OwnerDocument.CreateTextNode(value.ToString());
                        node.AppendChild(text);

                        XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(TYPEREF_ATTR, GetNameSpace());
                        attr.Value = resolver.TypeReference(value);
                        node.Attributes.Append(attr);
                    }
				}
				else
				{
					// The short type name, such as "Int32", must match a case in GetValue. The
					// text is ToString output and is read back with the matching Parse, both under
					// the current culture.
					XmlElement node = this.CreatePropertyNode(name, value.GetType().Name);
					XmlText text = currentNode.OwnerDocument.CreateTextNode(value.ToString());
					node.AppendChild(text);
				}
			}
			else if (value.GetType().IsArray)
			{
				Type type = value.GetType();
				
				// arrayType stores the element type's full name without its assembly. Each item
				// becomes an ArrayItem child, recursing for nested values, and a null item becomes
				// an Empty node.
				XmlElement element = this.CreatePropertyNode(name, "Array");
				currentNode.AppendChild(element);
				
				XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(ARRTYPE_ATTR, GetNameSpace());
				attr.Value = type.GetElementType().FullName;
				element.Attributes.Append(attr);
				
				// The finally restores currentNode even if writing an item throws.
				this.SetCurrentNode(element);
				try
				{
					foreach (object item in (Array)value)
					{
						this.AddValue("ArrayItem", item);
					}
				}
				finally
				{
					this.GetPreviousNode();
				}
			}
			else if (value is IXmlable)
			{
                // Uses the same two header forms as enums. Once the header element is attached,
                // the object's own Save writes its properties as children of it.
                XmlElement node = null;
                if (resolver == null)
                {
                    node = this.CreatePropertyNode(name, value.GetType().FullName);
                    currentNode.AppendChild(node);

                    XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(ASSEMBLY_ATTR, GetNameSpace());
                    attr.Value = value.GetType().Assembly.FullName;
                    node.Attributes.Append(attr);
                }
                else
                {
                    node = this.CreatePropertyNode(name, "Object");
                    currentNode.AppendChild(node);

                    XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(TYPEREF_ATTR, GetNameSpace());
                    attr.Value = resolver.TypeReference(value);
                    node.Attributes.Append(attr);
                }

                IXmlable xmlValue = value as IXmlable;
                this.SetCurrentNode(node);
				try
				{
					xmlValue.Save(this);
				}
				finally
				{
					this.GetPreviousNode();
				}
			}
			else
			{
				// Reached for reference types that are neither arrays nor IXmlable, such as a
				// List.
				throw new Exception("Object " + value.GetType().FullName + " does not support IXmlable.");
			}
	    }
		
		/// <summary>
		/// Looks only at direct children of currentNode in the element namespace, with the name
		/// encoded as on write. Any XPath error counts as absent.
		/// </summary>
		public bool ValueExists(string name)
		{
			try
			{
				string nameFilter = this.elementPrefix + ":" + XmlConvert.EncodeName(name);
				XmlElement node = currentNode.SelectSingleNode(nameFilter, nsmgr) as XmlElement;
				return (node != null);
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// As in the other typed getters, a missing element throws from GetPropertyNode before the
		/// try. Text that fails to parse is logged and replaced by a default, here false.
		/// </summary>
		public bool GetBoolean(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return bool.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Boolean value for {0} could not be parsed: {1}", name, node.InnerText);
                return false;
            }
		}
		
		public byte GetByte(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return byte.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Byte value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
		
		public char GetChar(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
			// Empty text gives '\0'. Text longer than one character makes char.Parse throw, since
			// nothing catches here.
			return node.InnerText.Length > 0 ? char.Parse(node.InnerText) : '\0';
		}

        public DateTime GetDateTime(string name)
        {
            XmlElement node = this.GetPropertyNode(name);
            try
            {
                return DateTime.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "DateTime value for {0} could not be parsed: {1}", name, node.InnerText);
                return DateTime.MinValue;
            }
        }
		
		public Decimal GetDecimal(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return decimal.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Decimal value for {0} could not be parsed: {1}", name, node.InnerText);
                return decimal.Zero;
            }
		}

        public double GetDouble(string name)
        {
            XmlElement node = this.GetPropertyNode(name);
            try
            {
                return double.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Double value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
        }

		public Guid GetGuid(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return new Guid(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "GUID value for {0} could not be parsed: {1}", name, node.InnerText);
                return Guid.Empty;
            }
		}

		public short GetInt16(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return short.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Int16 value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
		
		public Int32 GetInt32(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return Int32.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Integer value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
		
		public Int64 GetInt64(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return Int64.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Int64 value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
        		
		public SByte GetSByte(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return SByte.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "SByte value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
		
		public Single GetSingle(string name)
		{
			XmlElement node = this.GetPropertyNode(name);
            try
            {
                return Single.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "Single value for {0} could not be parsed: {1}", name, node.InnerText);
                return 0;
            }
		}
		
		/// <summary>
		/// A null written by AddValue has no text, so it reads back here as an empty string.
		/// </summary>
		public String GetString(string name)
		{
			return this.GetPropertyNode(name).InnerText;
		}

        public TimeSpan GetTimeSpan(string name)
        {
            XmlElement node = this.GetPropertyNode(name);
            try
            {
                return TimeSpan.Parse(node.InnerText);
            }
            catch
            {
                logger.Log(LogLevel.Error, "TimeSpan value for {0} could not be parsed: {1}", name, node.InnerText);
                return TimeSpan.MinValue;
            }
        }

		/// <summary>
		/// The unsigned getters have no catch, so a parse failure propagates instead of returning
		/// 0.
		/// </summary>
		public UInt16 GetUInt16(string name)
		{
			return UInt16.Parse(this.GetPropertyNode(name).InnerText);
		}
		
		public UInt32 GetToUInt32(string name)
		{
			return UInt32.Parse(this.GetPropertyNode(name).InnerText);
		}
		
		public UInt64 GetToUInt64(string name)
		{
			return UInt64.Parse(this.GetPropertyNode(name).InnerText);
		}
		
		private XmlElement GetPropertyNode(string name)
		{
			return GetNode(name);
		}

		/// <summary>
		/// The prefix:encoded-name filter resolves through nsmgr to elementNS and matches only
		/// direct children; for example, "my name" becomes "my_x0020_name", as in
		/// CreatePropertyNode. If several children share the name, the first wins.
		/// </summary>
		private XmlElement GetNode(string name)
		{
			string nameFilter = this.elementPrefix + ":" + XmlConvert.EncodeName(name);
			XmlElement node = currentNode.SelectSingleNode(nameFilter, nsmgr) as XmlElement;
			if (node == null)
			{
				throw new Exception("No property values found for " + name);
			}
			return node;
		}
		
		public object GetValue(string name)
		{
			XmlElement node = this.GetNode(name);
			return this.GetValue(node);
		}
		
		/// <summary>
		/// Dispatches on the type attribute, which must exist in the chosen properties namespace.
		/// Unlike the typed getters, a parse failure here throws.
		/// </summary>
		public object GetValue (XmlElement element)
		{
			XmlElement node = element;
			string type = node.Attributes[TYPE_ATTR, this.GetNameSpace()].Value;
			if (type == "Array")
			{
				// Reads each child element recursively in document order. Example: an int[] {1, 2}
				// has arrayType "System.Int32", yields two boxed ints and is copied into a new
				// int[2].
				object[] items = node.ChildNodes.OfType<XmlElement>().Select(e => this.GetValue(e)).ToArray();
				XmlAttribute arrAttr = node.Attributes[ARRTYPE_ATTR, this.GetNameSpace()];
				// Type.GetType on a name without an assembly finds only core-library or
				// calling-assembly types. Any other element type gives null, and the items come
				// back as object[].
				Type elementType = arrAttr != null ? Type.GetType(arrAttr.Value) : null;
				if (elementType == null)
				{
					return items;
				}
				Array typedArray = Array.CreateInstance(elementType, items.Length);
				Array.Copy(items, typedArray, items.Length);
				return typedArray;
			}
			else
			{
				string data = node.InnerText;
				switch (type)
				{
					case "Boolean": 
						return bool.Parse(data);
					case "Byte": 
						return byte.Parse(data);
					case "Char": 
						return char.Parse(data);
					case "DateTime": 
						return DateTime.Parse(data);
					case "DBNull": 
						return DBNull.Value;
					case "Decimal": 
						return decimal.Parse(data);
					case "Double": 
						return double.Parse(data);
					case "Empty": 
						return null;
					case "Guid": 
						return new Guid(data);
					case "Int16": 
						return short.Parse(data);
					case "Int32": 
						return Int32.Parse(data);
					case "Int64": 
						return Int64.Parse(data);
					case "SByte": 
						return SByte.Parse(data);
					case "Single": 
						return Single.Parse(data);
					case "String": 
						return data;
					case "UInt16": 
						return UInt16.Parse(data);
					case "UInt32": 
						return UInt32.Parse(data);
					case "UInt64": 
						return UInt64.Parse(data);
					// Needs the resolver, which XmlInfoReader always supplies. Enums are parsed
					// case-insensitively from the text; other types are created empty and filled
					// by their own Load, with currentNode on this element.
					case "Object":
						XmlAttribute attr = node.Attributes[TYPEREF_ATTR, this.GetNameSpace()];
						if (attr == null)
						{
							throw new Exception("Type reference attribute not found for " + type);
						}
						object typeObject = resolver.CreateObject(attr.Value);
						if (typeObject.GetType().IsEnum)
						{
							return Enum.Parse(typeObject.GetType(), data, true);
						}
						else
						{
							IXmlable xmlObject = (IXmlable) typeObject;
							this.SetCurrentNode(node);
							try
							{
								xmlObject.Load(this);
							}
							finally
							{
								this.GetPreviousNode();
							}
							return xmlObject;
						}
					// Handles the no-resolver write form: the assembly attribute is loaded with
					// Assembly.Load, and the full type name is looked up in it.
					default:
						attr = node.Attributes[ASSEMBLY_ATTR, this.GetNameSpace()];
						if (attr == null)
						{
							throw new Exception("Assembly attribute not found for " + type);
						}
						Type itemType = Assembly.Load(attr.Value).GetType(type);
						if (itemType.IsEnum)
						{
							return Enum.Parse(itemType, data, true);
						}
						else
						{
							if (!typeof(IXmlable).IsAssignableFrom(itemType))
							{
								throw new Exception("Type " + type + " does not support IXmlable interface.");
							}
							// Activator.CreateInstance needs a public parameterless constructor on
							// the IXmlable type.
							object item = Activator.CreateInstance(itemType);
							if (item == null)
							{
								throw new Exception("Cannot create type " + type + " from assembly " + attr.Value);
							}
							IXmlable obj = item as IXmlable;
							if (obj == null)
							{
								throw new Exception("Type " + type + " does not support IXmlable interface.");
							}
							this.SetCurrentNode(node);
							try
							{
								obj.Load(this);
							}
							finally
							{
								this.GetPreviousNode();
							}
							return item;
						}
				}
			}
		}
		
		/// <summary>
		/// Appends a new element with the encoded name in elementNS and no prefix, then sets the
		/// type attribute in the properties namespace. The returned element is already attached to
		/// currentNode.
		/// </summary>
		private XmlElement CreatePropertyNode(string name, string type)
		{
			XmlElement node = currentNode.OwnerDocument.CreateElement(XmlConvert.EncodeName(name), this.elementNS);
			currentNode.AppendChild(node);
			
			XmlAttribute attr = currentNode.OwnerDocument.CreateAttribute(TYPE_ATTR, this.GetNameSpace());
			attr.Value = type;
			node.Attributes.Append(attr);
			
			return node;
		}
		#endregion
}
}
