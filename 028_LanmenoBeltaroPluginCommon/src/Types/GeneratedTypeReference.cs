using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Plugin.Common.Types
{
	/// <summary>
	/// A reference to a type made up from a set of properties, for which code is generated.
	/// </summary>
	[Serializable]
	public class GeneratedTypeReference : TypeReference
	{
		private readonly List<ITypeProperty> properties;

		/// <summary>
		/// Constructs a reference to a generated type with the given properties.
		/// </summary>
		/// <param name="properties">The properties of the generated type.</param>
		internal GeneratedTypeReference(IEnumerable<ITypeProperty> properties)
		{
			this.properties = properties.ToList();
			// The id is built from the properties, so two generated types with the same
			// properties in the same order are the same type.
			Id = "{" + string.Join(";", this.properties.Select(p => p.Name + ":" + p.Access + ":" + p.TypeReference.Id)) + "}";
		}

		/// <summary>
		/// Constructs a reference from serialized data (the id and each property's name, type and access).
		/// </summary>
		protected GeneratedTypeReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			var names = (string[])info.GetValue("names", typeof(string[]));
			var types = (ITypeReference[])info.GetValue("types", typeof(ITypeReference[]));
			var access = (AccessType[])info.GetValue("access", typeof(AccessType[]));
			properties = names.Select((name, i) => (ITypeProperty)new TypeProperty(name, types[i], access[i])).ToList();
		}

		/// <inheritdoc/>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("names", properties.Select(p => p.Name).ToArray());
			info.AddValue("types", properties.Select(p => p.TypeReference).ToArray());
			info.AddValue("access", properties.Select(p => p.Access).ToArray());
		}

		/// <summary>
		/// Gets the name of the generated type, listing its property names.
		/// </summary>
		public override string Name { get { return "{" + string.Join(", ", properties.Select(p => p.Name)) + "}"; } }

		/// <inheritdoc/>
		public override bool IsGenerated { get { return true; } }

		/// <inheritdoc/>
		public override IEnumerable<ITypeProperty> GetProperties()
		{
			return properties.AsReadOnly();
		}

		/// <inheritdoc/>
		public override ITypeProperty GetProperty(string name)
		{
			return properties.FirstOrDefault(p => p.Name == name);
		}

		/// <summary>
		/// Two generated references are equal when they have the same properties.
		/// </summary>
		protected override bool AreEqual(ITypeReference reference)
		{
			return Id == reference.Id;
		}

		/// <summary>
		/// Equal generated types have equal ids, so the hash comes from the id.
		/// </summary>
		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}
}
