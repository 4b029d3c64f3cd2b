using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// Represents a reference to a plugin or business object type.
	/// </summary>
	[Serializable]
	public abstract class TypeReference : ITypeReference, ISerializable
	{
		/// Constructor

		/// <summary>
		/// Constructs a new instance of the <see cref="TypeReference"/> type.
		/// </summary>
		protected TypeReference()
		{
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="TypeReference"/> type using the specified <see cref="SerializationInfo"/>.
		/// Invoked automatically via deserialization.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to initialize the instance from.</param>
		/// <param name="context">The source for the serialized stream.</param>
		protected TypeReference(SerializationInfo info, StreamingContext context)
		{
			// The "id" key must match the one written in GetObjectData, or deserialization throws.
			// Derived classes that add fields must read their own keys in their own constructor.
			Id = info.GetString("id");
		}

		/// Properties

		/// <summary>
		/// Gets the unique id of the type.
		/// </summary>
		public virtual string Id { get; protected set; }

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		public virtual string Name { get { return Id; } }

		/// <summary>
		/// Gets a value indicating whether the type is a plugin resource.
		/// </summary>
		public virtual bool IsResource { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether the type is a compiled type.
		/// </summary>
		public virtual bool IsCompiled { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether the type is an enumerable.
		/// </summary>
		public virtual bool IsEnumerable { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether the type is a list.
		/// </summary>
		public virtual bool IsList { get { return false; } }

		/// <summary>
		/// Gets a value indicating whether the type is generated.
		/// </summary>
		public virtual bool IsGenerated { get { return false; } }

		/// Methods

		/// <summary>
		/// Gets the content type of the enumerable.
		/// </summary>
		/// <returns>A <see cref="ITypeReference"/> representing the content type.</returns>
		public virtual ITypeReference GetEnumerableContentType()
		{
			// Non-enumerable references return null, so callers should check IsEnumerable or
			// handle null.
			return null;
		}

		/// <summary>
		/// Gets the CLR <see cref="Type"/> that this type wraps.
		/// </summary>
		/// <returns>The CLR <see cref="Type"/>.</returns>
		public virtual Type GetUnderlyingType()
		{
			// The base returns null when no CLR type is wrapped, so callers must handle null.
			return null;
		}

		/// <summary>
		/// Gets the <see cref="ITypeProperty"/>s of the type.
		/// </summary>
		/// <returns>An enumerable list of properties.</returns>
		public abstract IEnumerable<ITypeProperty> GetProperties();

		/// <summary>
		/// Gets a particular <see cref="ITypeProperty"/> of the type by name.
		/// </summary>
		/// <param name="name">The name of the property to get.</param>
		/// <returns>A <see cref="ITypeProperty"/> representing the property.</returns>
		public abstract ITypeProperty GetProperty(string name);

		/// <summary>
		/// Implemented in derived classes to include type-specific checks when
		/// testing user-defined type equality.  Does not need to check for null
		/// or type differences.
		/// </summary>
		/// <param name="reference">The <see cref="TypeReference"/> to test.</param>
		/// <returns>True if the specified <see cref="TypeReference"/> equals the current instance, otherwise false.</returns>
		protected abstract bool AreEqual(ITypeReference reference);

		/// <summary>
		/// Returns a value indicating whether this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">An object.</param>
		/// <returns>True if <paramref name="obj"/> equals the current instance, otherwise false.</returns>
		public override bool Equals(object obj)
		{
			// A non-TypeReference obj becomes null here, and since this instance is never null the
			// operator returns false, so Equals and == always agree.
			return this == obj as TypeReference;
		}

		/// <summary>
		/// Returns the hash code for this <see cref="TypeReference"/>.
		/// </summary>
		/// <returns>A hash code for the current <see cref="TypeReference"/>.</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with serialized type data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate.</param>
		/// <param name="context">The destination for the serialized stream.</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Derived overrides should call this base method, or the "id" value the
			// deserialization constructor reads will be missing.
			info.AddValue("id", Id);
		}

		/// <summary>
		/// Creates a <see cref="TypeReference"/> to a generated type.
		/// </summary>
		/// <param name="properties">The <see cref="ITypeProperty"/>s the generated type will have.</param>
		/// <returns>The newly created <see cref="TypeReference"/>.</returns>
		public static GeneratedTypeReference CreateGeneratedType(params ITypeProperty[] properties)
		{
			return TypeBuilder.CreateTypeReference(properties);
		}

		/// <summary>
		/// Creates a reference to a non-resource type.
		/// </summary>
		/// <param name="type">The type to which the reference refers.</param>
		/// <returns>A new compiled type reference.</returns>
		public static CompiledTypeReference Create(Type type)
		{
			// The false flag marks the reference as non-resource; CreateResource passes true to
			// the same constructor.
			return new CompiledTypeReference(type, false);
		}

		/// <summary>
		/// Creates a reference to a non-resource type.
		/// </summary>
		/// <param name="assemblyQualifiedName">The assembly-qualified name of the type to which the reference refers.</param>
		/// <returns>A new compiled type reference.</returns>
		public static CompiledTypeReference Create(string assemblyQualifiedName)
		{
			return new CompiledTypeReference(assemblyQualifiedName, false);
		}

		/// <summary>
		/// Creates a reference to a resource type.
		/// </summary>
		/// <param name="type">The type to which the reference refers.</param>
		/// <returns>A new compiled type reference.</returns>
		public static CompiledTypeReference CreateResource(Type type)
		{
			return new CompiledTypeReference(type, true);
		}

		/// <summary>
		/// Creates a reference to a resource type.
		/// </summary>
		/// <param name="assemblyQualifiedName">The assembly-qualified name of the type to which the reference refers.</param>
		/// <returns>A new compiled type reference.</returns>
		public static CompiledTypeReference CreateResource(string assemblyQualifiedName)
		{
			return new CompiledTypeReference(assemblyQualifiedName, true);
		}

		/// <summary>
		/// Creates a reference to an array list type.
		/// </summary>
		/// <param name="elementType">The type of the list elements.</param>
		/// <returns>A new array list type reference.</returns>
		public static ListTypeReference CreateList(ITypeReference elementType)
		{
			return new ListTypeReference(elementType);
		}

		public static ListTypeReference CreateList(Type type)
		{
			// The element reference is always created as non-resource.
			return CreateList(Create(type));
		}

		/// <summary>
		/// Compares two type references to determine whether they are equal.
		/// </summary>
		/// <param name="left">The first <see cref="TypeReference"/> to compare.</param>
		/// <param name="right">The second <see cref="TypeReference"/> to compare.</param>
		/// <returns>True if <paramref name="left"/> equals <paramref name="right"/>, otherwise false.</returns>
		public static bool operator ==(TypeReference left, TypeReference right)
		{
			// ReferenceEquals is used instead of == so these checks do not call this operator
			// again; it also makes two nulls equal.
			if (ReferenceEquals(left, right)) return true;
			// Exactly one side is null at this point, so the result is false and AreEqual never
			// receives null.
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null)) return false;
			// Exact runtime-type match means AreEqual is only ever called with an argument of its
			// own class, so overrides can cast without checking.
			if (left.GetType() != right.GetType()) return false;
			return left.AreEqual(right);
		}

		/// <summary>
		/// Compares two type references to determine whether they are different.
		/// </summary>
		/// <param name="left">The first type reference to compare.</param>
		/// <param name="right">The second type reference to compare.</param>
		/// <returns>True if <paramref name="left"/> does not equal <paramref name="right"/>, otherwise false.</returns>
		public static bool operator !=(TypeReference left, TypeReference right)
		{
			// Defined through == so that the two operators can never disagree, including for null
			// operands.
			return !(left == right);
		}
	}
}
