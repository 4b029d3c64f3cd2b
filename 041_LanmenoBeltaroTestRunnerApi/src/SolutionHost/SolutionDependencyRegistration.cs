/*
 * Resets the package manager to the given package set. The resulting dependency assemblies are
 * then used to rebuild the global Resolver registration and to register extra persistence types
 * from each assembly.
 */
using System.Reflection;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

internal static class SolutionDependencyRegistration
{
  public static async Task RegisterDependenciesAsync(SolutionDependencyManager packageManager, IEnumerable<PackageIdentity> packages)
  {
    await packageManager.ResetAndUsePackagesAsync(packages, null, CancellationToken.None, false);
    var dependencies = packageManager.Dependencies;
    // The registration is set only after the packages are loaded, so later Resolver.Get calls can
    // see types from those packages.
    InitialiseResolver(dependencies);
    RegisterPersistenceTypes(dependencies);
  }

  private static void InitialiseResolver(IEnumerable<SolutionDependencyPackage> dependencies)
  {
    // The assembly that holds TypeRegister is always added after the package assemblies, so its
    // registrations are included even when there are no packages.
    var assemblies = dependencies.Select(dependency => dependency.Assembly).Append(typeof(TypeRegister).Assembly);
    var dependencyRegistration = DependencyRegistration.Create(assemblies.ToArray());
    Resolver.SetRegistration(dependencyRegistration.GetInstance);
  }

  private static void RegisterPersistenceTypes(IEnumerable<SolutionDependencyPackage> dependencies)
  {
    foreach (var dependency in dependencies.Select(dependency => dependency.Assembly))
      PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(dependency);
  }
}
