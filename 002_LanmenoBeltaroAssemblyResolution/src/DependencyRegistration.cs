/*
 * Builds a SimpleInjector container by scanning the exported types of the given assemblies. Each
 * non-interface type is paired with every interface it implements from a fixed list of service
 * types, and each pair is registered as a singleton. One more service is bound to the first
 * exported type whose full name contains a given text. Create is the only way to get an instance,
 * so all registration finishes before GetInstance can be called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SimpleInjector;
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Compilation.Settings;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.AssemblyResolution
{
    public sealed class DependencyRegistration
    {
        private readonly Container container = new();

        private DependencyRegistration()
        {
            // Hide default constructor.
        }

        /// <summary>
        /// SimpleInjector locks the container on the first resolve, so any later registration on it
        /// would throw.
        /// </summary>
        public object GetInstance(Type serviceType) =>
            container.GetInstance(serviceType);

        public static DependencyRegistration Create(Assembly[] implementationAssemblies)
        {
            var registration = new DependencyRegistration();
            // Registration has to happen here, before the instance is handed out, because callers
            // resolve straight away and the container rejects changes once it has resolved.
            registration.RegisterImplementations(implementationAssemblies);
            return registration;
        }

        private void RegisterImplementations(Assembly[] implementationAssemblies)
        {
            Register(GetExternalServiceTypes(), implementationAssemblies);
            // The match is a substring test on the full name, so namespace text counts too. The
            // first hit in assembly order and type order wins.
            RegisterSpecificImplementation<ITypeReferenceFactory>("TypeReferenceFactory", implementationAssemblies);
        }

        private void RegisterSpecificImplementation<T>(string implementationTypePattern, Assembly[] assemblies) where T : class
        {
            // FindType throws ArgumentException if no exported type matches, so creation fails
            // rather than leaving the service unregistered.
            container.Register(typeof(T), FindType(implementationTypePattern, assemblies), Lifestyle.Singleton);
        }

        // Registers the given service types with matching implementations found in the provided assemblies.
        private void Register(IEnumerable<Type> serviceTypes, IEnumerable<Assembly> assemblies)
        {
            // Selects only services for which we can find implementations.
            var serviceImplementations = assemblies
                .SelectMany(assembly => assembly.GetExportedTypes(), (assembly, type) => (assembly, type))
                // Ignore library interfaces.
                .Where(a => !a.type.IsInterface)
                // Select the interfaces we are interested in for each class and construct a
                // flat, sequential collection of each service-type/implementation-type pair.
                .Select(a => (a.assembly, a.type, services: a.type.GetInterfaces().Intersect(serviceTypes)))
                .SelectMany(a => a.services, (a, service) => (service, implementation: a.type));

            // SimpleInjector rejects a second registration for the same service by default, so two
            // types implementing one listed interface make this throw.
            foreach (var (service, implementation) in serviceImplementations)
            {
                container.Register(service, implementation, Lifestyle.Singleton);
            }
        }

        // Returns a list of external service types the application may need.
        private static Type[] GetExternalServiceTypes() =>
            [
                typeof(ISettingReferenceExtractor),
                typeof(ICompiler),
                typeof(ICompiledSolutionFactory),
                typeof(ISystemFunctionInfoRegistry),
                typeof(ISystemVariableInfoRegistry),
                typeof(ITextExpressionUtility),
                typeof(IBeltaroSystem),
                typeof(IReferenceFactory),
                typeof(IReferenceParser),
                typeof(IExpressionParser),
                typeof(IExpressionCompiler),
                typeof(IExpressionEvaluatorFactory),
                typeof(INameUtility)
            ];

        // Find specific class using a format known by external callers
        private static Type FindType(string pattern, Assembly[] assemblies) =>
            assemblies
                .SelectMany(a => a.GetExportedTypes())
                .Where(t => t.FullName?.Contains(pattern) ?? false)
                .FirstOrDefault() ?? throw new ArgumentException($"No Type names match the pattern [{pattern}].");
    }
}
