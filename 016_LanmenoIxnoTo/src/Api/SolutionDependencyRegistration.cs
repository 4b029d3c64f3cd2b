/*
 * Restores a solution's NuGet dependencies through the package manager, then hands the resulting
 * assemblies to the type resolver and to persistence registration. Both public entry points wrap
 * their manager call in a delegate that returns the dependencies plus the restore result. The
 * shared helper runs that delegate before any registration and reports progress at each stage. The
 * new-solution path takes the latest packages and drops the result, while the existing-solution
 * path restores a given package list, optionally allowing warnings, and returns the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Packages.Api.Client.NuGet;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.IxnoTo.Api;

internal static class SolutionDependencyRegistration
{
    public static async Task ForNewSolutionAsync(SolutionDependencyManager packageManager,
        IProgress<string> progress,
        CancellationToken cancellationToken)
    {
        await RegisterDependenciesAsync(async () =>
        {
            PackageRestoreResult result =
                await packageManager.ResetAndUseLatestPackagesAsync(progress, cancellationToken);
                
            // Dependencies is read only after the reset completes, so it reflects the restored
            // set.
            return (packageManager.Dependencies, result);
        }, progress);
    }

    public static async Task<PackageRestoreResult> ForExistingSolutionAsync(SolutionDependencyManager packageManager,
        IEnumerable<PackageIdentity> packages,
        IProgress<string> progress,
        CancellationToken cancellationToken,
        bool allowWarnings = false)
    {
        return await RegisterDependenciesAsync(async () =>
        {
            PackageRestoreResult result = 
                await packageManager.ResetAndUsePackagesAsync(packages, progress, cancellationToken, allowWarnings);

            return (packageManager.Dependencies, result);
        }, progress);
    }

    private static async Task<PackageRestoreResult> RegisterDependenciesAsync(
        Func<Task<(IReadOnlyCollection<SolutionDependencyPackage>, PackageRestoreResult)>> packageManagerOperation,
        IProgress<string> progress)
    {
        // When progress is null, each report is skipped.
        progress?.Report("Restoring solution dependencies...");

        (IReadOnlyCollection<SolutionDependencyPackage> dependencies, PackageRestoreResult result) =
            await packageManagerOperation();

        progress?.Report("Registering solution dependencies...");

        // Registration starts only once the operation has finished, so it sees the restored
        // assemblies; if the operation throws, neither step runs.
        InitialiseResolver(dependencies);
        RegisterPersistenceTypes(dependencies);

        progress?.Report("Done");

        return result;
    }

    private static void InitialiseResolver(IEnumerable<SolutionDependencyPackage> dependencies)
    {
        // The resolver's registration is replaced with one built from every dependency assembly
        // plus the assembly holding TypeRegister.
        Resolver.SetRegistration(
            DependencyRegistration.Create(
                dependencies.Select(d => d.Assembly)
                    .Append(typeof(TypeRegister).Assembly)
                    .ToArray())
            .GetInstance);
    }

    private static void RegisterPersistenceTypes(IEnumerable<SolutionDependencyPackage> dependencies)
    {
        foreach (System.Reflection.Assembly assembly in dependencies.Select(d => d.Assembly))
        {
            PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(assembly);
        }
    }
}
