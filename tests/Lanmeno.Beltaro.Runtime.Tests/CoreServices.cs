using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.SolutionDependencies.Types;

namespace Lanmeno.Beltaro.Runtime.Tests
{
    /// <summary>
    /// Registers the services of the solution dependency package that the domain asks the resolver
    /// for while a solution is built, saved and loaded (name rules and the type system), as the
    /// programs' SolutionDependencyRegistration does: one resolver over the dependency assembly and
    /// the TypeRegister assembly, then the dependency's persistence types. Done once, since the
    /// resolver is process-wide.
    /// </summary>
    internal static class CoreServices
    {
        private static readonly Lazy<bool> registration = new(() =>
        {
            var dependency = typeof(TypeReferenceFactory).Assembly;
            Resolver.SetRegistration(DependencyRegistration.Create([dependency, typeof(TypeRegister).Assembly]).GetInstance);
            PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(dependency);
            return true;
        });

        public static void Register() => _ = registration.Value;
    }
}
