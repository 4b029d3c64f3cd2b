using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.SolutionDependencies.Types;

namespace Lanmeno.Beltaro.Converter.Tests
{
    /// <summary>
    /// Registers the solution dependency services the domain asks the resolver for (name rules and
    /// the type system), as the programs' SolutionDependencyRegistration does. Done once, since the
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
