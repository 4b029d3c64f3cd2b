using System;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// A property of a referenced type.
	/// </summary>
	[Serializable]
	public class TypeProperty : ITypeProperty
	{
		/// <summary>
		/// Constructs a new <see cref="TypeProperty"/> of the given type.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="typeReference">The type of the property.</param>
		/// <param name="accessType">Whether the property can be read, written or both.</param>
		public TypeProperty(string name, ITypeReference typeReference, AccessType accessType = AccessType.ReadWrite)
		{
			Name = name;
			TypeReference = typeReference;
			Access = accessType;
		}

		/// <summary>
		/// Constructs a new <see cref="TypeProperty"/> of the given CLR type.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="type">The type of the property.</param>
		/// <param name="accessType">Whether the property can be read, written or both.</param>
		public TypeProperty(string name, Type type, AccessType accessType = AccessType.ReadWrite)
			: this(name, Types.TypeReference.Create(type), accessType)
		{
		}

		/// <summary>
		/// Gets the id of the property, which is its name.
		/// </summary>
		public string Id { get { return Name; } }

		/// <inheritdoc/>
		public string Name { get; private set; }

		/// <inheritdoc/>
		public ITypeReference TypeReference { get; private set; }

		/// <inheritdoc/>
		public AccessType Access { get; private set; }
	}
}
