using Lanmeno.Beltaro.TypeImport.Interfaces;

namespace Lanmeno.Beltaro.TypeImport.Api;

/// <summary>
/// Represents a property of an Imported Complex Type
/// </summary>
/// <param name="Name">The property's name</param>
/// <param name="TypeMapping">Identifies the type, using an identifier from <see cref="BuiltinTypes"/>.</param>
record ComplexTypeProperty(string Name, int TypeMapping);
