using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// A reference to a <see cref="Type"/> implemented in a compiled .NET assembly.
	/// </summary>
	[Serializable]
	public class CompiledTypeReference : TypeReference
	{
		/// <summary>
		/// The CLR type, resolved from the id on first use when the reference was made from a name.
		/// </summary>
		[NonSerialized]
		private Type type;
		private readonly bool isResource;

		/// <summary>
		/// Constructs a reference to the given type.
		/// </summary>
		/// <param name="type">The type to which the reference refers.</param>
		/// <param name="isResource">Whether the type is a plugin resource.</param>
		public CompiledTypeReference(Type type, bool isResource)
		{
			this.type = type ?? throw new ArgumentNullException(nameof(type));
			this.isResource = isResource;
			Id = type.AssemblyQualifiedName;
		}

		/// <summary>
		/// Constructs a reference to the type with the given assembly-qualified name.
		/// </summary>
		/// <param name="assemblyQualifiedName">The assembly-qualified name of the type to which the reference refers.</param>
		/// <param name="isResource">Whether the type is a plugin resource.</param>
		public CompiledTypeReference(string assemblyQualifiedName, bool isResource)
		{
			if (string.IsNullOrWhiteSpace(assemblyQualifiedName)) { throw new ArgumentNullException(nameof(assemblyQualifiedName)); }
			this.isResource = isResource;
			Id = assemblyQualifiedName;
		}

		/// <summary>
		/// Constructs a reference from serialized data (the id and whether the type is a resource).
		/// </summary>
		protected CompiledTypeReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			isResource = info.GetBoolean("isresource");
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("isresource", isResource);
		}

		/// <summary>
		/// Gets the name of the type, without namespace or assembly.
		/// </summary>
		public override string Name
		{
			get
			{
				var underlyingType = GetUnderlyingType();
				return underlyingType != null ? underlyingType.Name : Id.Split(',')[0].Split('.').Last();
			}
		}

		/// <inheritdoc/>
		public override bool IsResource { get { return isResource; } }

		/// <inheritdoc/>
		public override bool IsCompiled { get { return true; } }

		/// <summary>
		/// Gets a value indicating whether the type is an enumerable; a string is not taken as one.
		/// </summary>
		public override bool IsEnumerable
		{
			get
			{
				var underlyingType = GetUnderlyingType();
				return underlyingType != null && underlyingType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(underlyingType);
			}
		}

		/// <summary>
		/// Gets the element type of an array, or the item type of a generic enumerable.
		/// </summary>
		public override ITypeReference GetEnumerableContentType()
		{
			if (!IsEnumerable) { return null; }
			var underlyingType = GetUnderlyingType();
			if (underlyingType.IsArray) { return Create(underlyingType.GetElementType()); }
			var enumerableInterface = underlyingType.IsGenericType && underlyingType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
				? underlyingType
				: underlyingType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
			return Create(enumerableInterface != null ? enumerableInterface.GetGenericArguments()[0] : typeof(object));
		}

		/// <summary>
		/// Gets the CLR type, or null if the assembly-qualified name cannot be resolved.
		/// </summary>
		public override Type GetUnderlyingType()
		{
			return type ?? (type = Type.GetType(Id, false));
		}

		/// <summary>
		/// Gets the public instance properties of the type.
		/// </summary>
		public override IEnumerable<ITypeProperty> GetProperties()
		{
			var underlyingType = GetUnderlyingType();
			if (underlyingType == null) { return Enumerable.Empty<ITypeProperty>(); }
			return underlyingType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0)
				.Select(ToTypeProperty)
				.ToList();
		}

		/// <summary>
		/// Gets the public instance property of the type with the given name, or null.
		/// </summary>
		public override ITypeProperty GetProperty(string name)
		{
			var property = GetUnderlyingType()?.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
			return property == null ? null : ToTypeProperty(property);
		}

		/// <summary>
		/// Two compiled references are equal when they name the same type.
		/// </summary>
		protected override bool AreEqual(ITypeReference reference)
		{
			return Id == reference.Id;
		}

		/// <summary>
		/// Equal references name the same type, so the hash comes from the id.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		private static ITypeProperty ToTypeProperty(PropertyInfo property)
		{
			var canRead = property.GetGetMethod() != null;
			var canWrite = property.GetSetMethod() != null;
			var accessType = canRead && canWrite ? AccessType.ReadWrite : canRead ? AccessType.Read : AccessType.Write;
			return new TypeProperty(property.Name, Create(property.PropertyType), accessType);
		}
	}
}
