using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// Builds references to generated types from a set of properties.
	/// </summary>
	public class TypeBuilder
	{
		private readonly List<ITypeProperty> properties = new List<ITypeProperty>();

		/// <summary>
		/// Adds a property to the type being built.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="typeReference">The type of the property.</param>
		/// <param name="accessType">Whether the property can be read, written or both.</param>
		public void AddProperty(string name, ITypeReference typeReference, AccessType accessType)
		{
			Names.IsNameValid(name, true);
			if (properties.Any(p => p.Name == name)) { throw new Exception(string.Format("Property [{0}] already exists.", name)); }
			properties.Add(new TypeProperty(name, typeReference, accessType));
		}

		/// <summary>
		/// Creates a reference to a generated type with the properties added so far.
		/// </summary>
		public GeneratedTypeReference CreateTypeReference()
		{
			return new GeneratedTypeReference(properties);
		}

		/// <summary>
		/// Creates a reference to a generated type with the given properties.
		/// </summary>
		/// <param name="properties">The properties the generated type will have.</param>
		public static GeneratedTypeReference CreateTypeReference(params ITypeProperty[] properties)
		{
			var builder = new TypeBuilder();
			foreach (var property in properties)
			{
				builder.AddProperty(property.Name, property.TypeReference, property.Access);
			}
			return builder.CreateTypeReference();
		}
	}
}
