using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update04
{
	#region Structured Values

	/// <summary>
	/// A reference to a <see cref="System.Type"/> implemented in a compiled .NET assembly.
	/// </summary>
	internal record CompiledTypeReference(Type Type) : ITypeReference;

	/// <summary>
	/// A reference to a Beltaro object type.
	/// </summary>
	internal record BeltaroTypeReference : ITypeReference;

	/// <summary>
	/// A reference to a structured type.
	/// </summary>
	internal record StructuredTypeReference(string Id) : ITypeReference
	{
		/// <summary>
		/// Gets a list of <see cref="TypeProperty"/> values that specify the properties of the structured type.
		/// </summary>
		public List<TypeProperty> Properties { get; } = new List<TypeProperty>();
	}

	/// <summary>
	/// A reference to a static enumerable (list) type.
	/// </summary>
	internal record ListTypeReference(ITypeReference EnumerableType) : ITypeReference;

	#endregion
}
