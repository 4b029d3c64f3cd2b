namespace Lanmeno.Beltaro.Common.SDK.Manager
{
	using NuGet.Packaging.Core;
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Linq;
	using global::System.Reflection;
	using Lanmeno.Beltaro.Installation;
	using Lanmeno.Beltaro.Packages.API;
	using Lanmeno.Beltaro.Plugin.Common;
	using Lanmeno.Beltaro.Plugin.Common.Types;
	using WebResources = Lanmeno.Beltaro.Common.Sdk.WebResources;

	/// <summary>
	/// Describes a plugin assembly and contained function, service and type providers.
	/// </summary>
	public class PluginDescriptor
	{
		/// <summary>
		/// This name serves as the built-in plugin's title and package id, and it is the basis of
		/// its help URL.
		/// </summary>
		private const string builtInPlugin = "Beltaro";
		private const string setValueAssemblyQualifiedName = //hard-coded AQN instead of typeof to dot improt types from Lanmeno.Beltaro.Components.Standard in SDK assembly
			"Lanmeno.Beltaro.Components.Standard.SetValue, Lanmeno.Beltaro.Components.Standard, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

		/// <summary>
		/// Sets drop a duplicate descriptor according to the descriptor types' own equality.
		/// </summary>
		private readonly HashSet<FunctionItemDescriptor> functions = new HashSet<FunctionItemDescriptor>();
		private readonly HashSet<ServiceItemDescriptor> services = new HashSet<ServiceItemDescriptor>();
		private readonly HashSet<TypeItemDescriptor> types = new HashSet<TypeItemDescriptor>();

		/// <summary>
		/// Lazy, so the plugin's resolver is only instantiated on the first name lookup.
		/// </summary>
		private Lazy<ITypeResolver> typeResolver;

		private PluginDescriptor()
		{

		}

		/// <summary>
		/// Retrieves a collection of function providers contained in a plugin.
		/// </summary>
		public IEnumerable<FunctionItemDescriptor> Functions => this.functions;

		/// <summary>
		/// Retrieves a collection of service providers contained in a plugin.
		/// </summary>
		public IEnumerable<ServiceItemDescriptor> Services => this.services;

		/// <summary>
		/// Retrieves a collection of type providers contained in a plugin.
		/// </summary>
		public IEnumerable<TypeItemDescriptor> Types => this.types;

		/// <summary>
		/// Retrieves the package assembly.
		/// </summary>
		public Assembly Assembly { get; private set; }

		/// <summary>
		/// Retrieves the package title.
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Retrieves the package identity.
		/// </summary>
		public PackageIdentity Identity { get; private set; }

		/// <summary>
		/// Retrieves the package help URL.
		/// </summary>
		public string HelpUrl { get; private set; }

		/// <summary>
		/// Indicates whether the plugin is built-in.
		/// </summary>
		public bool IsBuiltIn { get; private set; }

		/// <summary>
		/// Indicates whether the package is obsolete.
		/// </summary>
		public bool IsObsolete { get; private set; }

		/// <summary>
		/// Tries to retrieve a resolved type name, using the type resolver supplied for the plugin.
		/// </summary>
		/// <param name="typeName">Raw type name to resolve.</param>
		/// <param name="resolvedTypeName">Resolved result type name.</param>
		/// <returns><c>True</c>, if the type could be resolved by the enclosed type resolver, <c>False</c> otherwise.</returns>
		internal bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName)
		{
			// The out value stays null whenever no resolver exists, and the method then returns
			// false.
			resolvedTypeName = default;

			return typeResolver.Value?.TryGetResolvedTypeName(typeName, out resolvedTypeName) ?? false;
		}

		/// <summary>
		/// Creates a plugin descriptor for the built-in plugin.
		/// </summary>
		/// <returns>A <see cref="PluginDescriptor"/> object for the built-in plugin.</returns>
		public static PluginDescriptor CreateBuiltIn(IApplicationContext context)
		{
			var descriptor = new PluginDescriptor();
			// Resolving the type by name loads the standard components assembly at run time. If it
			// cannot be found, Type.GetType returns null and GetAssembly throws
			// ArgumentNullException.
			var pluginAssembly = Assembly.GetAssembly(Type.GetType(setValueAssemblyQualifiedName));

			// The built-in plugin has no resolver, so TryGetResolvedTypeName always returns false
			// for it.
			descriptor.typeResolver = new Lazy<ITypeResolver>(() => null);
			// Only concrete provider types are taken, since Activator cannot instantiate abstract
			// ones.
			bool validComponentTypes(Type type) =>
				(typeof(FunctionProvider).IsAssignableFrom(type) ||
					typeof(ServiceProvider).IsAssignableFrom(type) ||
					typeof(TypeProvider).IsAssignableFrom(type))
				&& !type.IsAbstract;

			descriptor.Assembly = pluginAssembly;
			descriptor.Title = builtInPlugin;
			descriptor.Identity = new PackageIdentity(builtInPlugin, NuGet.Versioning.NuGetVersion.Parse(context.Info.ApplicationVersion.ToString()));
			// Spaces are stripped from the title for the URL, e.g. "My Plugin" becomes "MyPlugin".
			descriptor.HelpUrl = string.Format(WebResources.PluginReferenceHelpUrlFormat, builtInPlugin.Replace(" ", string.Empty));
			descriptor.IsBuiltIn = true;
			descriptor.IsObsolete = false;

			var componentTypes = pluginAssembly.GetExportedTypes().Where(validComponentTypes);

			descriptor.AddComponents(componentTypes);

			return descriptor;
		}

		/// <summary>
		/// Creates a plugin descriptor.
		/// </summary>
		/// <param name="pluginPackage">A plugin package object contining information pertaining to the
		/// plugin that is being added.
		/// </param>
		public static PluginDescriptor Create(PluginPackage pluginPackage)
		{
			if (pluginPackage == null)
			{
				throw new ArgumentNullException(nameof(pluginPackage));
			}
			else if (!pluginPackage.IsValid)
			{
				throw new Exception("Plugin is not valid.");
			}

			var descriptor = new PluginDescriptor();
			var pluginAssembly = Assembly.LoadFrom(pluginPackage.FileName);

			// A blank or unknown resolver type name yields null, so lookups return false instead
			// of throwing. A resolver type needs a public parameterless constructor.
			descriptor.typeResolver = new Lazy<ITypeResolver>(() =>
			{
				if (string.IsNullOrEmpty(pluginPackage?.TypeResolverTypeName))
				{
					return null;
				}

				var resolverType = pluginAssembly.GetType(pluginPackage.TypeResolverTypeName, throwOnError: false);

				if (resolverType is null)
				{
					return null;
				}

				return (ITypeResolver)Activator.CreateInstance(resolverType);
			});
			descriptor.Assembly = pluginAssembly;
			descriptor.Title = pluginPackage.Title;
			descriptor.Identity = pluginPackage.Plugin.Identity;
			descriptor.HelpUrl = string.Format(WebResources.PluginReferenceHelpUrlFormat, pluginPackage.Title.Replace(" ", string.Empty));
			descriptor.IsBuiltIn = false;
			descriptor.IsObsolete = pluginPackage.IsObsolete;

			// throwOnError is true, so any listed name missing from the assembly throws and aborts
			// Create.
			var componentTypes = pluginPackage.FunctionTypeNames
				.Concat(pluginPackage.ServiceTypeNames)
				.Concat(pluginPackage.TypeTypeNames)
				.Select(s => pluginAssembly.GetType(s, true));

			descriptor.AddComponents(componentTypes);

			return descriptor;
		}

		/// <summary>
		/// Adds a collection of components to the plugin.
		/// </summary>
		/// <param name="componentTypes">Collection of component types to be added.</param>
		private void AddComponents(IEnumerable<Type> componentTypes)
		{
			// The query is lazy, so the Any() check and the loop each enumerate it and each run
			// the type lookups.
			if (componentTypes == null || !componentTypes.Any())
			{
				return;
			}

			foreach (var componentType in componentTypes)
			{
				// The checks run in this order, so a type is registered once, under the first base
				// it matches. Types matching none are silently ignored.
				if (typeof(TypeProvider).IsAssignableFrom(componentType))
				{
					// Each provider is instantiated immediately and needs a public parameterless
					// constructor.
					var typeProvider = Activator.CreateInstance(componentType) as TypeProvider;
					types.Add(new TypeItemDescriptor(typeProvider, this));
				}
				else if (typeof(FunctionProvider).IsAssignableFrom(componentType))
				{
					var funcProvider = Activator.CreateInstance(componentType) as FunctionProvider;
					functions.Add(new FunctionItemDescriptor(funcProvider, this));
				}
				else if (typeof(ServiceProvider).IsAssignableFrom(componentType))
				{
					var servProvider = Activator.CreateInstance(componentType) as ServiceProvider;
					services.Add(new ServiceItemDescriptor(servProvider, this));
				}
			}
		}
	}
}
