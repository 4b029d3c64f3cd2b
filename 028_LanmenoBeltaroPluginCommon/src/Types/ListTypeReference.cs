using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// A reference to a list of items of another referenced type.
	/// </summary>
	[Serializable]
	public class ListTypeReference : TypeReference
	{
		private readonly ITypeReference elementType;

		/// <summary>
		/// Constructs a reference to a list of the given element type.
		/// </summary>
		/// <param name="elementType">The type of the list elements.</param>
		public ListTypeReference(ITypeReference elementType)
		{
			this.elementType = elementType ?? throw new ArgumentNullException(nameof(elementType));
			Id = "List<" + elementType.Id + ">";
		}

		/// <summary>
		/// Constructs a reference from serialized data (the id and the element type).
		/// </summary>
		protected ListTypeReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			elementType = (ITypeReference)info.GetValue("elementtype", typeof(ITypeReference));
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("elementtype", elementType);
		}

		/// <summary>
		/// Gets the name of the list type, for example "List&lt;String&gt;".
		/// </summary>
		public override string Name { get { return "List<" + elementType.Name + ">"; } }

		/// <inheritdoc/>
		public override bool IsEnumerable { get { return true; } }

		/// <inheritdoc/>
		public override bool IsList { get { return true; } }

		/// <summary>
		/// Gets the element type of the list.
		/// </summary>
		public override ITypeReference GetEnumerableContentType()
		{
			return elementType;
		}

		/// <summary>
		/// A list has no properties of its own.
		/// </summary>
		public override IEnumerable<ITypeProperty> GetProperties()
		{
			return Enumerable.Empty<ITypeProperty>();
		}

		/// <summary>
		/// A list has no properties of its own, so this always returns null.
		/// </summary>
		public override ITypeProperty GetProperty(string name)
		{
			return null;
		}

		/// <summary>
		/// Two list references are equal when their element types are equal.
		/// </summary>
		protected override bool AreEqual(ITypeReference reference)
		{
			return Equals(elementType, reference.GetEnumerableContentType());
		}

		/// <summary>
		/// Equal lists have equal ids, so the hash comes from the id.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
