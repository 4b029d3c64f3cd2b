using System.Reflection;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Persistence.Helpers;

namespace Lanmeno.Beltaro.Convert.Api
{
    /// <summary>
    /// Registers the solution dependencies as the other programs do: one resolver over the
    /// dependency assemblies and the assembly holding TypeRegister, then each dependency's
    /// persistence types. The converter takes the solution dependency assemblies that ship beside
    /// it, once per run.
    /// </summary>
    internal static class SolutionDependencyRegistration
    {
        private static readonly Lazy<Assembly[]> dependencies = new(() =>
        {
            var assemblies = Directory.GetFiles(AppContext.BaseDirectory, "Lanmeno.Beltaro.SolutionDependencies.*.dll")
                .Select(path => Assembly.Load(AssemblyName.GetAssemblyName(path))).ToArray();
            Resolver.SetRegistration(DependencyRegistration.Create(assemblies.Append(typeof(TypeRegister).Assembly).ToArray()).GetInstance);
            foreach (var assembly in assemblies)
                PersistenceRegistrationHelper.RegisterAdditionalPersistenceTypes(assembly);
            return assemblies;
        });

        public static void Register() => _ = dependencies.Value;
    }
}
