using System.Reflection;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.SolutionDependencies.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Tests;

/// <summary>
/// Registers the solution dependency assemblies as the programs' SolutionDependencyRegistration does: one resolver
/// over the dependency assemblies and the TypeRegister assembly, then each dependency's persistence types. The
/// resolver is process-wide, so every test of this project registers through here, once.
/// </summary>
internal static class SolutionDependencyServices
{
    private static readonly Assembly[] dependencies = [typeof(TypeReferenceFactory).Assembly, typeof(Compilation.Compiler).Assembly];

    private static readonly Lazy<bool> registration = new(() =>
    {
        Resolver.SetRegistration(DependencyRegistration.Create([.. dependencies, typeof(TypeRegister).Assembly]).GetInstance);
        foreach (var dependency in dependencies)
            PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(dependency);
        return true;
    });

    public static void Register() => _ = registration.Value;
}
