using Lanmeno.IxnoTo.Api.Helpers.TypeImport;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.TypeImport.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lanmeno.IxnoTo.Api.Helpers.CustomType
{
    /// <summary>
    /// Provides static methods allowing the user to import type definitions from various sources, such as databases or web services.
    /// </summary>
    public static class TypeImportHelpers
    {
        // The type importer factory is loaded from a separate AssemblyLoadContext, so it's necessary to use Lazy to avoid type lookup
        // failures that can happen, for instance, when the Designer starts during a TI. This way the general Designer functionality is
        // kept working even if TI is failing to load.
        private static readonly Lazy<ITypeImporterFactory> typeImporterFactory;

        /// <summary>
        /// Only the lazy factory is set up here; the assembly is loaded on the first Value access,
        /// so a failing load affects only the type-import calls.
        /// </summary>
        static TypeImportHelpers()
        {
            typeImporterFactory = new Lazy<ITypeImporterFactory>(() =>
            {
                // The path is resolved next to this assembly, under the typeimport folder.
                var assemblyContext = new TypeImportAssemblyLoadContext(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "typeimport", "Lanmeno.Beltaro.TypeImport.Api.dll"));
                // Creates the first exported type that implements ITypeImporterFactory; First
                // throws when there is none.
                return (ITypeImporterFactory)Activator.CreateInstance(
                    assemblyContext
                    .LoadFromAssemblyName(new AssemblyName("Lanmeno.Beltaro.TypeImport.Api"))
                    .GetExportedTypes()
                    .First(t => t.GetInterfaces().Contains(typeof(ITypeImporterFactory))));
            });
        }

        /// <summary>
        /// Determines if the Designer can create one or more new custom types using the specified <paramref name="data"/>.
        /// You can use this method to check whether the specified <paramref name="data"/> is correctly formatted or not.
        /// </summary>
        /// <param name="data">The data in a given format.</param>
        /// <param name="error">When this method returns, this parameter gets a value that describes an error why Designer cannot import the specified <paramref name="data"/>.</param>
        /// <returns>
        /// <c>true</c> if the Designer can create custom type(s) using the specified <paramref name="data"/>; Otherwise, <c>false</c>.
        /// </returns>
        public static bool CanCreateFromData(string data, out string error)
        {
            // Name and unique-name callback are passed as null, because only validation is done
            // here.
            var typeImporter = typeImporterFactory.Value.Create(null, data, null);
            var importInfo = typeImporter.GetImportInfo();
            error = importInfo.Error;
            return importInfo.CanCreate;
        }

        /// <summary>
        /// Creates one or more new custom types using the specified <paramref name="data"/>.
        /// </summary>
        public static Lanmeno.Beltaro.Domain.CustomType[] CreateFromData(string desiredName, string data, Func<string, bool, string> getUniqueName)
        {
            // Throws when the importer assembly fails to load, because Lazy rethrows its cached
            // failure.
            var typeImporter = typeImporterFactory.Value.Create(desiredName, data, getUniqueName);
            return typeImporter.CreateFromData();
        }
    }
}
