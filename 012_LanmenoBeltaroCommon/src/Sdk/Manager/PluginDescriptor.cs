using NuGet.Packaging.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Packages.Api.Client;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Contains plugin information.
    /// </summary>
    public class PluginDescriptor
    {
        private readonly PluginPackage pluginPackage;
        private readonly Lazy<ITypeResolver> typeResolver;

        private readonly HashSet<FunctionItemDescriptor> functions = new HashSet<FunctionItemDescriptor>();
        private readonly HashSet<ServiceItemDescriptor> services = new HashSet<ServiceItemDescriptor>();
        private readonly HashSet<TypeItemDescriptor> types = new HashSet<TypeItemDescriptor>();

        /// <summary>
        /// Initializes a new instance of the plugin descriptor.
        /// </summary>
        /// <param name="pluginPackage">The package that contains the plugin information.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="pluginPackage"/> is <see langword="null"/>.</exception>
        public PluginDescriptor(PluginPackage pluginPackage)
        {
            this.pluginPackage = pluginPackage ?? throw new ArgumentNullException(nameof(pluginPackage));

            // The resolver is created on first use, so plugins whose names are never resolved
            // never instantiate it.
            typeResolver = new Lazy<ITypeResolver>(
                () =>
                {
                    if (string.IsNullOrEmpty(pluginPackage?.TypeResolverTypeName))
                    {
                        return null;
                    }

                    // A missing type name returns null instead of throwing, leaving the plugin
                    // without a resolver.
                    if (!(pluginPackage.Assembly.GetType(pluginPackage.TypeResolverTypeName, false) is Type typeResolverType))
                    {
                        return null;
                    }

                    return (ITypeResolver)Activator.CreateInstance(typeResolverType);
                }
            );

            AddComponents();
        }

        /// <summary>
        /// Functions in this plugin.
        /// </summary>
        public IEnumerable<FunctionItemDescriptor> Functions => functions;

        /// <summary>
        /// Services in this plugin.
        /// </summary>
        public IEnumerable<ServiceItemDescriptor> Services => services;

        /// <summary>
        /// Types in this plugin.
        /// </summary>
        public IEnumerable<TypeItemDescriptor> Types => types;

        /// <summary>
        /// Assembly providing this plugin.
        /// </summary>
        public Assembly Assembly => pluginPackage.Assembly;

        /// <summary>
        /// Title of this plugin.
        /// </summary>
        public string Title => pluginPackage.Title;

        /// <summary>
        /// Package identity of this plugin.
        /// </summary>
        public PackageIdentity Identity => pluginPackage.Identity;

        /// <summary>
        /// Help URL for this plugin.
        /// </summary>
        public string HelpUrl => string.Format(WebResources.PluginReferenceHelpUrlFormat, pluginPackage.Title.Replace(" ", string.Empty));

        /// <summary>
        /// Determines if this plugin is obsolete.
        /// </summary>
        public bool IsObsolete => pluginPackage.IsObsolete;

        /// <summary>
        /// The <see cref="PluginPackage"/> describing this plugin.
        /// </summary>
        internal PluginPackage PluginPackage => pluginPackage;

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Equality and hashing follow the package, so two descriptors for the same package
            // compare equal.
            return obj is PluginDescriptor other && other.PluginPackage.Equals(PluginPackage);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return PluginPackage.GetHashCode();
        }

        /// <summary>
        /// Resolves the type name into one usable by Reflection.
        /// </summary>
        /// <param name="typeName">The type name to resolve.</param>
        /// <param name="resolvedTypeName">If a type resolver exists and the type name could could be resolved, it will contain the resolved type name, or be null otherwise.</param>
        internal bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName)
        {
            resolvedTypeName = null;
            // With no resolver this returns false and leaves resolvedTypeName null.
            return typeResolver.Value?.TryGetResolvedTypeName(typeName, out resolvedTypeName) ?? false;
        }

        private void AddComponents()
        {
            // Types are looked up with throwOnError, so a listed name missing from the assembly
            // fails construction.
            var classes = pluginPackage.FunctionTypeNames.Concat(pluginPackage.ServiceTypeNames).Concat(pluginPackage.TypeTypeNames)
                .Select(s => pluginPackage.Assembly.GetType(s, throwOnError: true));

            if (!(classes?.Any() ?? false))
            {
                return;
            }

            foreach (var func in classes)
            {
                // ITypeProvider is checked first; the type descriptor's constructor treats it as a
                // function provider, so the order matters.
                if (typeof(ITypeProvider).IsAssignableFrom(func))
                {
                    var instance = Activator.CreateInstance(func) as ITypeProvider;
                    // Each descriptor is given this instance, so this must run after the package
                    // field is set.
                    types.Add(new TypeItemDescriptor(instance, this));
                }
                else if (typeof(IFunctionProvider).IsAssignableFrom(func))
                {
                    var instance = Activator.CreateInstance(func) as IFunctionProvider;
                    functions.Add(new FunctionItemDescriptor(instance, this));
                }
                else if (typeof(IServiceProvider).IsAssignableFrom(func))
                {
                    var instance = Activator.CreateInstance(func) as IServiceProvider;
                    services.Add(new ServiceItemDescriptor(instance, this));
                }
            }
        }
    }
}
