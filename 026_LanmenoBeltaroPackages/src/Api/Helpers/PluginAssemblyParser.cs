using Mono.Cecil;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Packages.Api.Extensions;

namespace Lanmeno.Beltaro.Packages.Api.Helpers;

/// <summary>
/// Parses a plugin assembly to find any nested definition information.
/// </summary>
internal class PluginAssemblyParser
{
    /// <summary>
    /// Indicates whether this assembly being parsed contains any items (functions, services or types) that implement
    /// the required Beltaro interfaces for them to be consumed.
    /// </summary>
    public bool ContainsItems { get; init; }

    /// <summary>
    /// The path of the assembly file that was parsed.
    /// </summary>
    public string AssemblyFilePath { get; init; } = string.Empty;

    /// <summary>
    /// The fully qualified names of any classes in the assembly that implement <see cref="IFunctionProvider"/>.
    /// </summary>
    public string[] FunctionTypeNames { get; init; } = [];

    /// <summary>
    /// The fully qualified names of any classes in the assembly that implement
    /// <see cref="Interfaces.Plugin.ServiceProvider.IServiceProvider"/>.
    /// </summary>
    public string[] ServiceTypeNames { get; init; } = [];

    /// <summary>
    /// The fully qualified names of any classes in the assembly that implement <see cref="ITypeProvider"/>.
    /// </summary>
    public string[] TypeTypeNames { get; init; } = [];

    /// <summary>
    /// The fully qualified name of a type that implements <see cref="Interfaces.Plugin.Types.ITypeResolver"/> if there
    /// is one.
    /// </summary>
    public string? TypeResolverTypeName { get; init; }

    /// <summary>
    /// Names are compared as strings against Cecil metadata, so the plugin interfaces are never
    /// loaded from the package; the host's own interface assemblies supply the names.
    /// </summary>
    private static readonly string functionProviderFullName = typeof(IFunctionProvider).FullName!;
    private static readonly string serviceProviderFullName = typeof(Interfaces.Plugin.ServiceProvider.IServiceProvider).FullName!;
    private static readonly string typeProviderFullName = typeof(ITypeProvider).FullName!;

    /// <summary>
    /// The trailing dots keep a namespace that merely begins with these words, such as "SystemX",
    /// from being treated as framework code.
    /// </summary>
    private static readonly string[] namespacesToIgnore = ["System.", "Microsoft."];

    /// <summary>
    /// Parses the specified package to find any plugin items that can be consumed by Beltaro.
    /// </summary>
    /// <param name="package">The package to parse.</param>
    /// <param name="packageInstallPath">The location of the package when it is installed.</param>
    /// <returns>
    /// This parser's representation of any assemblies that were found in the specified package.
    /// </returns>
    public static IEnumerable<PluginAssemblyParser> Parse(IPackage package, string packageInstallPath)
    {
        // One entry is added per .dll file found, including files that failed to parse, so callers
        // can see every file that was examined.
        var assemblyCache = new List<PluginAssemblyParser>();

        foreach (var path in package.LocalResolvePaths)
        {
            // Only the top level of each resolve path is searched; assemblies in subdirectories
            // are not parsed.
            foreach (var assemblyFilePath in Directory.GetFiles(path, "*.dll"))
            {
                // Any failure while reading or inspecting one file is caught below, so a single
                // bad or non-.NET file does not stop the scan of the rest.
                try
                {
                    // A fresh resolver is created for each file and disposed with it, so
                    // assemblies that Cecil cached for one file are not kept for the next.
                    using var assemblyResolver = new PackageDirectoryAssemblyResolver(package, packageInstallPath);
                    using var assemblyDefinition = ReadAssembly(assemblyFilePath, assemblyResolver);
                    // Only top-level types of the main module are enumerated; nested types are not
                    // considered as providers.
                    var publicTypeDefinitions = assemblyDefinition
                        .MainModule
                        .Types
                        .Where(type => type.IsPublic && !type.IsAbstract && !type.IsInterface);

                    // Build up a list of public non-abstract classes that implement Beltaro plugin interfaces.
                    var functions = new List<TypeDefinition>();
                    var services = new List<TypeDefinition>();
                    var types = new List<TypeDefinition>();
                    // Each type is classified as at most one provider kind, so a class
                    // implementing several provider interfaces is listed once.
                    var providerType = DefinitionType.None;

                    foreach (var publicTypeDefinition in publicTypeDefinitions)
                    {
                        if (TryEvaluateTypeInformation(publicTypeDefinition, out providerType))
                        {
                            switch (providerType)
                            {
                                case DefinitionType.Function:
                                    functions.Add(publicTypeDefinition);
                                    break;
                                case DefinitionType.Service:
                                    services.Add(publicTypeDefinition);
                                    break;
                                case DefinitionType.Type:
                                    types.Add(publicTypeDefinition);
                                    break;
                            }
                        }
                    }

                    // Then determine if any of these implement the type resolver.
                    var typeResolvers = publicTypeDefinitions.Where(type => IsValidTypeResolver(type));

                    // The query is deferred and is enumerated again for Count, Join and
                    // FirstOrDefault; all of these see the same types because the module is
                    // unchanged.
                    if (typeResolvers.Count() > 1)
                    {
                        // This throw is caught by the handler below, so an assembly with two
                        // resolvers is recorded as containing no items rather than failing the
                        // whole package.
                        throw new Exception($"Multiple type resolvers [{string.Join(", ", typeResolvers.Select(t => t.FullName).ToArray())}] found in [{assemblyFilePath}].");
                    }

                    // TypeResolverTypeName becomes an empty string, not null, when no resolver
                    // exists, so callers must test for empty.
                    assemblyCache.Add(new PluginAssemblyParser
                    {
                        ContainsItems = functions.Concat(services).Concat(types).Any(),
                        AssemblyFilePath = assemblyFilePath,
                        FunctionTypeNames = functions.Select(t => t.FullName).ToArray(),
                        ServiceTypeNames = services.Select(t => t.FullName).ToArray(),
                        TypeTypeNames = types.Select(t => t.FullName).ToArray(),
                        TypeResolverTypeName = typeResolvers.FirstOrDefault()?.FullName ?? string.Empty
                    });
                }
                catch
                {
                    // Failed files keep empty name arrays and a null resolver name from the
                    // property initialisers.
                    assemblyCache.Add(new PluginAssemblyParser
                    {
                        ContainsItems = false,
                        AssemblyFilePath = assemblyFilePath
                    });
                }
            }
        }

        return assemblyCache;
    }

    /// <summary>
    /// Reads an assembly definition from the specified file using the specified assembly resolver.
    /// </summary>
    /// <param name="assemblyFilePath">The path of the file to read the assembly definition from.</param>
    /// <param name="assemblyResolver">The assembly resolver to use for this assembly definition.</param>
    /// <returns>
    /// A <see cref="AssemblyDefinition"/> instance representing the assembly within the specified file.
    /// </returns>
    private static AssemblyDefinition ReadAssembly(string assemblyFilePath, IAssemblyResolver assemblyResolver)
    {
        var parameters = new ReaderParameters
        {
            AssemblyResolver = assemblyResolver,
        };
        // Cecil reads the assembly's metadata only, so no package code is loaded or run while
        // parsing.
        return AssemblyDefinition.ReadAssembly(assemblyFilePath, parameters);
    }

    /// <summary>
    /// Inspects the specified type definition to determine if it is a service, function or type provider, where the
    /// type is derived from an interface, another class that implements one or more interfaces, or both.
    /// </summary>
    /// <param name="typeDefinitionToInspect">
    /// The first type to inspect when determining its plugin type information.
    /// </param>
    /// <param name="definitionType">
    /// Will be set to a provider type if the specified type definition instance implements a function, service or
    /// type provider interface. Otherwise it will be set to <see cref="DefinitionType.None"/>.
    /// </param>
    /// <returns>
    /// A boolean value indicating whether the specified type is a function, service or type provider.
    /// </returns>
    private static bool TryEvaluateTypeInformation(TypeDefinition typeDefinitionToInspect, out DefinitionType definitionType)
    {
        // Can't get this functionality if we don't have a type definition.
        while (true)
        {
            // The out value is reset on every pass, so a failed walk up the hierarchy always ends
            // with None.
            definitionType = DefinitionType.None;

            if (typeDefinitionToInspect is null)
            {
                return false;
            }

            // Check if the class implements one of the required interfaces.
            if (typeDefinitionToInspect.HasInterface(typeProviderFullName))
            {
                definitionType = DefinitionType.Type;
                return true;
            }

            if (typeDefinitionToInspect.HasInterface(functionProviderFullName))
            {
                definitionType = DefinitionType.Function;
                return true;
            }

            if (typeDefinitionToInspect.HasInterface(serviceProviderFullName))
            {
                definitionType = DefinitionType.Service;
                return true;
            }

            // When we reach System.Object, this is the end of the line.
            if (typeDefinitionToInspect.BaseType is null)
            {
                return false;
            }

            // If any of the base types have unqualified namespaces, no point going on.
            if (Array.Exists(namespacesToIgnore, name => typeDefinitionToInspect.BaseType.FullName.StartsWith(name)))
            {
                return false;
            }

            // If the class doesn't implement what we need, check any base type(s) it may inherit from.
            typeDefinitionToInspect = typeDefinitionToInspect.BaseType.Resolve();
        }
    }

    /// <summary>
    /// Determines whether the specified <see cref="TypeDefinition"/> instance represents a valid type resolver, i.e.
    /// it directly implements the type resolver interface and has a public parameterless constructor.
    /// </summary>
    /// <param name="typeDefinition">The object to inspect.</param>
    /// <returns>true if the type could be used to resolve plugin items; false otherwise.</returns>
    private static bool IsValidTypeResolver(TypeDefinition typeDefinition)
    {
        var typeResolverFullName = typeof(Interfaces.Plugin.Types.ITypeResolver).FullName;
        // Unlike the provider check, only interfaces declared directly on the type count, so a
        // resolver inherited from a base class is not detected.
        return typeDefinition.HasInterfaces && typeDefinition.Interfaces.Any(i => i?.InterfaceType?.FullName == typeResolverFullName) && typeDefinition.HasMethods && typeDefinition.Methods.Where(method => method.IsConstructor && method.IsPublic && !method.HasParameters).Any();
    }

    /// <summary>
    /// An enumeration that contains possible definition types.
    /// </summary>
    private enum DefinitionType
    {
        None,
        Function,
        Service,
        Type,
    }

    /// <summary>
    /// A custom assembly resolver for resolving the dependencies of a package being loaded from disk. It will try to
    /// load all dependent assembly files from the specified local package instance.
    /// </summary>
    private class PackageDirectoryAssemblyResolver : DefaultAssemblyResolver
    {
        // We need to use a string rather than the local package property.
        private readonly string packageInstallPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageDirectoryAssemblyResolver"/> class using the specified
        /// local package and its location on disk.
        /// </summary>
        /// <param name="package">The local package containing the dependent assemblies.</param>
        /// <param name="packageInstallPath">The location of the package's files.</param>
        public PackageDirectoryAssemblyResolver(IPackage package, string packageInstallPath)
        {
            this.packageInstallPath = packageInstallPath;

            // Remove the default .NET search directories for resolving assemblies. These cause false matches on
            // automatically generated assemblies (e.g. resources file assemblies as localised package assemblies),
            // and in a local install it causes a Beltaro assembly to be used to resolve package dependencies that cannot
            // use that assembly as they are being loaded within the shared context and so this also causes exceptions.
            foreach (var searchDirectory in GetSearchDirectories())
            {
                // Search directories are removed before the package paths are added, so only the
                // package's own directories are searched.
                RemoveSearchDirectory(searchDirectory);
            }

            foreach (var directoryPath in package.LocalResolvePaths.Concat(package.DependencyResolvePaths))
            {
                // Local paths are added before dependency paths, so a matching assembly in the
                // package's own folder is found first.
                AddSearchDirectory(directoryPath);
            }
        }

        public override AssemblyDefinition? Resolve(AssemblyNameReference name)
        {
            // Attempt to resolve the specified dependency assembly reference using the updated search paths.
            // It is important that we don't resolve any dependencies from outside our installation path (such as
            // Beltaro specific interface assemblies) otherwise we may become locked to those versions and can never
            // upgrade them (since Beltaro controls the version of those assemblies whilst it is running).
            try
            {
                var definition = base.Resolve(name);
                // An assembly found outside the install path is treated as unresolved, and any
                // resolution error is also reported as null rather than thrown.
                return IsInInstallPath(definition) ? definition : null;
            }
            catch
            {
                return null;
            }
        }

        public override AssemblyDefinition? Resolve(AssemblyNameReference name, ReaderParameters parameters)
        {
            // Attempt to resolve the specified dependency assembly reference using the updated search paths.
            // It is important that we don't resolve any dependencies from outside our installation path (such as
            // Beltaro specific interface assemblies) otherwise we may become locked to those versions and can never
            // upgrade them (since Beltaro controls the version of those assemblies whilst it is running).
            try
            {
                var definition = base.Resolve(name, parameters);
                return IsInInstallPath(definition) ? definition : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the given <paramref name="definition"/> "main module" file name starts with
        /// our install path.
        /// </summary>
        /// <param name="definition">The definition to test.</param>
        /// <returns>True if <paramref name="definition"/> is not null and within our install path, false otherwise.</returns>
        private bool IsInInstallPath(AssemblyDefinition? definition) =>
            definition?.MainModule?.FileName?.StartsWith(packageInstallPath, StringComparison.InvariantCultureIgnoreCase) == true;
    }
}
