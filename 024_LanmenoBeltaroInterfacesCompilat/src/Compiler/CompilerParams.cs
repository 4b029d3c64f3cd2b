using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

/// <summary>
/// Parameters that are used when assembling component plans into a C# executable assembly.
/// </summary>
public sealed class CompilerParams
{
	/// <summary>
	/// Initializes a new instance of the <see cref="CompilerParams"/> class.
	/// </summary>
	/// <param name="compilerClient"><see cref="ICompilerClient"/> that provides facilities for looking up information such as types, expressions and settings.</param>
	/// <param name="buildDir">Directory into which to assemble the assembly.</param>
	/// <param name="resourcesToEmbed">Resources (such as emulated services) to be embeded into the output assembly.</param>
	/// <param name="typeFactory"><see cref="ITypeReferenceFactory"/> for creating and retrieving <see cref="ITypeReference"/> instances.</param>
	/// <param name="debugMode">Value indicating whether the compiled assembly is for debugging.</param>
	public CompilerParams(ICompilerClient compilerClient, string buildDir,
		IReadOnlyDictionary<string, object> resourcesToEmbed, ITypeReferenceFactory typeFactory, bool debugMode)
	{
		// Required collaborators throw on null at construction so later build steps can use them
		// without checks.
		CompilerClient = compilerClient ?? throw new ArgumentNullException(nameof(compilerClient));
		// Null, empty or whitespace build directories are rejected; the exception's message is the
		// parameter name.
		BuildDir = !string.IsNullOrWhiteSpace(buildDir) ? buildDir : throw new ArgumentException(nameof(buildDir));
		// A null resource map becomes an empty one, so callers can enumerate ResourcesToEmbed
		// without a null check.
		ResourcesToEmbed = resourcesToEmbed ?? ImmutableDictionary<string, object>.Empty;
		TypeFactory = typeFactory ?? throw new ArgumentNullException(nameof(typeFactory));
		DebugMode = debugMode;
	}

	/// <summary>
	/// Gets a <see cref="ICompilerClient"/> that provides facilities for looking up information such as types, expressions and settings.
	/// </summary>
	public ICompilerClient CompilerClient { get; }

	/// <summary>
	/// Gets the directory into which to assemble the assembly.
	/// </summary>
	public string BuildDir { get; }

	/// <summary>
	/// Gets the resources (such as emulated services) to be embeded into the output assembly.
	/// </summary>
	public IReadOnlyDictionary<string, object> ResourcesToEmbed { get; }

	/// <summary>
	/// Gets the <see cref="ITypeReferenceFactory"/> for creating and retrieving <see cref="ITypeReference"/> instances.
	/// </summary>
	public ITypeReferenceFactory TypeFactory { get; }

	/// <summary>
	/// Gets a value indicating whether the compiled assembly is for debugging.
	/// </summary>
	public bool DebugMode { get; }
}
