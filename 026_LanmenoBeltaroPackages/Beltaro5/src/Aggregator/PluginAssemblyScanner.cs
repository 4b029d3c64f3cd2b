using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Cecil;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Packages.API.Aggregator
{
    /// <summary>
    /// Finds a plugin's library and its function, service and type providers and type resolver by
    /// reading metadata with Mono.Cecil, so no plugin code is loaded. The first library in the
    /// plugin's folder that holds a provider is the plugin's.
    /// </summary>
    internal static class PluginAssemblyScanner
    {
        public static PluginPackage Create(string title, PackageIdentityResolver plugin, Action<string, TraceLevel> loggerCallback)
        {
            var pluginPackage = new PluginPackage { Title = title, Plugin = plugin, FunctionTypeNames = new string[0], ServiceTypeNames = new string[0], TypeTypeNames = new string[0] };
            var errors = new StringBuilder();
            foreach (var dll in plugin.ResolvePaths.Take(1).SelectMany(p => Directory.GetFiles(p, "*.dll")))
            {
                try
                {
                    using var assembly = AssemblyDefinition.ReadAssembly(dll);
                    var types = assembly.MainModule.Types.Where(t => t.IsPublic && !t.IsAbstract).ToArray();
                    var typeTypes = types.Where(t => InheritsFrom(t, typeof(TypeProvider).FullName)).ToArray();
                    var functionTypes = types.Where(t => InheritsFrom(t, typeof(FunctionProvider).FullName)).Except(typeTypes).ToArray();
                    var serviceTypes = types.Where(t => InheritsFrom(t, typeof(ServiceProvider).FullName)).ToArray();
                    if (!typeTypes.Any() && !functionTypes.Any() && !serviceTypes.Any())
                        continue;

                    pluginPackage.FileName = dll;
                    pluginPackage.FunctionTypeNames = functionTypes.Select(t => t.FullName).ToArray();
                    pluginPackage.ServiceTypeNames = serviceTypes.Select(t => t.FullName).ToArray();
                    pluginPackage.TypeTypeNames = typeTypes.Select(t => t.FullName).ToArray();
                    pluginPackage.TypeResolverTypeName = types.FirstOrDefault(t => t.Interfaces.Any(i => i.InterfaceType.FullName == typeof(ITypeResolver).FullName))?.FullName;
                    pluginPackage.ContainsComponents = true;
                    break;
                }
                catch (Exception e)
                {
                    errors.AppendLine($"{dll}: {e}");
                }
            }

            if (!pluginPackage.ContainsComponents && errors.Length > 0)
                loggerCallback?.Invoke(errors.ToString(), TraceLevel.Error);
            return pluginPackage;
        }

        /// <summary>
        /// Base types are followed inside the plugin's module; one from another assembly ends the walk.
        /// </summary>
        private static bool InheritsFrom(TypeDefinition type, string baseTypeFullName) =>
            type.BaseType != null && (type.BaseType.FullName == baseTypeFullName ||
                type.BaseType is TypeDefinition baseType && InheritsFrom(baseType, baseTypeFullName));
    }
}
