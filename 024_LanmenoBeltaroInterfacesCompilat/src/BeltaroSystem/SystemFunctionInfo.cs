using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

/// <summary>
/// Information about a Beltaro System Function.
/// </summary>
public sealed class SystemFunctionInfo
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SystemFunctionInfo"/> class.
	/// </summary>
	/// <param name="name">The name of the System Function.</param>
	/// <param name="templateExpression">The expression to use when requested in a template.</param>
	/// <param name="description">The System Function description.</param>
	/// <param name="validType">The type of object on which the function can be called.</param>
	/// <param name="outputType">The type of the value returned by the System Function.</param>
	public SystemFunctionInfo(string name, string templateExpression, string description, Type validType, TypeInfo outputType)
	{
		Name = name;
		TemplateExpression = templateExpression;
		Description = description;
		ValidType = validType;
		OutputType = outputType;
	}

	/// <summary>
	/// Gets the name of the System Function.
	/// </summary>
	public string Name { get; }

	/// <summary>
	/// Gets the expression to use when requested in a template.
	/// </summary>
	public string TemplateExpression { get; }

	/// <summary>
	/// Gets the System Function description.
	/// </summary>
	public string Description { get; }

	/// <summary>
	/// Gets the type of object on which the function can be called.
	/// </summary>
	public Type ValidType { get; }

	/// <summary>
	/// Gets the type of the value returned by the System Function.
	/// </summary>
	public TypeInfo OutputType { get; }

	/// <inheritdoc />
	public override bool Equals(object obj)
	{
		// Two functions are equal by name and valid type alone, so the same name on different
		// types gives distinct entries, while description, template and output type are ignored.
		return obj is SystemFunctionInfo info && Name == info.Name && ValidType == info.ValidType;
	}

	/// <inheritdoc />
	public override int GetHashCode()
	{
		// Hashes only Name and ValidType to match Equals; both must be non-null or this throws.
		// For example, hash("x") of 5 and type hash 3 gives 5 * 17 + 3 = 88.
		return Name.GetHashCode() * 17 + ValidType.GetHashCode();
	}
}
