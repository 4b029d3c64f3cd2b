using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Represents a reference to a plugin or business object type.
	/// </summary>
	public interface ITypeReference
	{
		/// <summary>
		/// Gets the unique id of the type.
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets a value indicating whether the type is a plugin resource.
		/// </summary>
		bool IsResource { get; }

		/// <summary>
		/// Gets a value indicating whether the type is a compiled type.
		/// </summary>
		bool IsCompiled { get; }

		/// <summary>
		/// Gets a value indicating whether the type is an enumerable.
		/// </summary>
		bool IsEnumerable { get; }

		/// <summary>
		/// Gets a value indicating whether the type is a list.
		/// </summary>
		bool IsList { get; }

		/// <summary>
		/// Gets a value indicating whether the type is generated.
		/// </summary>
		bool IsGenerated { get; }

		/// <summary>
		/// Gets the content type of the enumerable.
		/// </summary>
		ITypeReference GetEnumerableContentType();

		/// <summary>
		/// Gets the CLR <see cref="Type"/> that this type wraps.
		/// </summary>
		Type GetUnderlyingType();

		/// <summary>
		/// Gets the <see cref="ITypeProperty"/>s of the type.
		/// </summary>
		IEnumerable<ITypeProperty> GetProperties();

		/// <summary>
		/// Gets a particular <see cref="ITypeProperty"/> of the type by name.
		/// </summary>
		/// <param name="name">The name of the property to get.</param>
		ITypeProperty GetProperty(string name);
	}
}
