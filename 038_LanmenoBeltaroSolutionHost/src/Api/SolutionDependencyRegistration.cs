/*
 * Loads a solution's packages and makes their assemblies known to the resolver and to the
 * persistence layer. The package manager is first reset to the given packages. Then the resolver
 * registration is built from the package assemblies plus the assembly holding TypeRegister.
 * Finally each package assembly's extra persistence types are registered. An
 * OperationCanceledException in any step is swallowed, leaving the later steps undone.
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
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.Beltaro.SolutionHost.Api
{
    /// <summary>
    /// Solution dependency registration.
    /// </summary>
    internal static class SolutionDependencyRegistration
    {
        /// <summary>
        /// Register depdendencies.
        /// </summary>
        /// <param name="packageManager"></param>
        /// <param name="packages"></param>
        /// <returns></returns>
        public static async Task RegisterDependenciesAsync(SolutionDependencyManager packageManager,
            IEnumerable<PackageIdentity> packages)
        {
            try
            {
                await packageManager.ResetAndUsePackagesAsync(packages, null, CancellationToken.None, false);
                // Read after the reset so both registrations below see only the packages just
                // applied.
                var dependencies = packageManager.Dependencies;
                InitialiseResolver(dependencies);
                RegisterPersistenceTypes(dependencies);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static void InitialiseResolver(IReadOnlyCollection<SolutionDependencyPackage> dependencies)
        {
            // The assembly holding TypeRegister is appended so its types are registered alongside
            // those from the packages.
            Resolver.SetRegistration(DependencyRegistration.Create(dependencies.Select(d => d.Assembly)
                .Append(typeof(TypeRegister).Assembly).ToArray()).GetInstance);
        }

        private static void RegisterPersistenceTypes(IReadOnlyCollection<SolutionDependencyPackage> dependencies)
        {
            // Runs after the resolver is set up, once for each package assembly in dependency
            // order.
            foreach (var assembly in dependencies.Select(d => d.Assembly))
            {
                PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(assembly);
            }
        }
    }
}
