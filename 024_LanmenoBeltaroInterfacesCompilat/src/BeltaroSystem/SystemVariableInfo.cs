using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

/// <summary>
/// Information about a Beltaro System Variable.
/// </summary>
public sealed class SystemVariableInfo
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SystemVariableInfo"/> class.
	/// </summary>
	/// <param name="name">The name of the System Variable.</param>
	/// <param name="returnType">The type of the variable.</param>
	/// <param name="qualifiedName">The fully qualified name of the code used to retrieve the variable's value.</param>
	/// <param name="description">The System Variable description.</param>
	public SystemVariableInfo(string name, Type returnType, string qualifiedName, string description)
	{
		// Every property is settable after construction, so values read earlier may no longer
		// match the instance.
		Name = name;
		ReturnType = returnType;
		QualifiedName = qualifiedName;
		Description = description;
	}

	/// <summary>
	/// Gets or sets the name of the System Variable.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets the type of the variable.
	/// </summary>
	public Type ReturnType { get; set; }

	/// <summary>
	/// Gets or sets the fully qualified name of the code used to retrieve the variable's value.
	/// </summary>
	public string QualifiedName { get; set; }

	/// <summary>
	/// Gets or sets the System Variable description.
	/// </summary>
	public string Description { get; set; }
}
