using System;
using System.Collections.Generic;
using System.Linq;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api;

// Used to ensure that the solution always has access to the correct version of its plugins
internal class PluginTracker : IDisposable
{
    /// <summary>
    /// Event triggered when a plugin (identified by the package identity) is added or removed by a domain item
    /// </summary>
    public event OnPluginUseChanged PluginUseChanged;
    /// <summary>
    /// add is true when the first domain item starts using a package and false when the last one
    /// stops. No event fires for the users in between.
    /// </summary>
    public delegate void OnPluginUseChanged(PackageIdentity packageIdentity, bool add);

    private readonly PluginManager pluginManager;

    // Keeps track of all plugins which are used by a domain item
    private readonly Dictionary<PackageIdentity, HashSet<string>> pluginDomainItemIds;

    // Caches the the packages identities of each component
    private readonly Dictionary<Type, PackageIdentity> componentTypePluginCache;

    // Caches the types of plugins to their package identities
    private readonly Dictionary<ITypeReference, PackageIdentity> pluginTypePluginCache;

    // Subscription to the solutions property change events
    private IDisposable changesSubscription;

    public PluginTracker(PluginManager pluginManager)
    {
        this.pluginManager = pluginManager ?? throw new ArgumentNullException("pluginManager");

        componentTypePluginCache = [];
        pluginTypePluginCache = [];
        pluginDomainItemIds = [];
    }

    public void Dispose()
    {
        // Clears tracking without raising PluginUseChanged for packages still in use, and stops
        // reacting to solution changes.
        componentTypePluginCache.Clear();
        pluginTypePluginCache.Clear();
        pluginDomainItemIds.Clear();

        changesSubscription?.Dispose();
        changesSubscription = null;
    }

    // Populates all data from the solution using the solutions current data
    public void PopulateFromExisting(Solution solution)
    {
        if (solution == null)
        {
            throw new ArgumentNullException("solution");
        }

        // Subscribing before the initial scan means changes made during the scan are not missed.
        // An item counted twice is harmless because usage is kept per domain item Id.
        changesSubscription = solution.PropertyChanges.Subscribe(HandlePropertyChange);

        // The solution itself and all its descendants are scanned.
        UpdateDomainItemUsage(solution, true);
    }

    // Updates domain item usage in the tracker on property changes
    private void HandlePropertyChange(PropertyChangedEventArgsBase args)
    {
        // Handle the updating of a single property event.
        if (args.IsSingleProperty)
        {
            // Property was of type CustomTypeProperty
            if (args.Owner is CustomTypeProperty property && args.PropertyName == nameof(property.TypeReference))
            {
                SinglePropertyChangedEventArgs eventArgs = args.AsSinglePropertyChangedEventArgs();

                // Handle updating to old type reference
                if (eventArgs.OldValue is ITypeReference oldTypeReference)
                {
                    // The old reference is released before the new one is taken. If this property
                    // is the only user of a package that both references map to, PluginUseChanged
                    // fires false and then true.
                    UpdateCustomTypePropertyUsage(property, oldTypeReference, false);
                }

                // Handle updating to new type reference
                if (eventArgs.NewValue is ITypeReference newTypeReference)
                {
                    UpdateCustomTypePropertyUsage(property, newTypeReference, true);
                }

                // Handled as a type reference change, so it is not also treated as a collection
                // change.
                return;
            }
        }

        // Handle the updating of a list of items event
        if (args.IsCollectionProperty)
        {
            CollectionPropertyChangedEventArgs eventArgs = args.AsCollectionPropertyChangedEventArgs();
            // Only Add and Remove update usage; Replace, Move and Reset leave it as it is.
            switch (eventArgs.EventArgs.Action)
            {
                // Collection of domain items has been added
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // The typed foreach casts each element, so a collection holding anything other
                    // than DomainItem throws InvalidCastException.
                    foreach (DomainItem item in eventArgs.EventArgs.NewItems)
                    {
                        UpdateDomainItemUsage(item, true);
                    }
                    break;
                // Collection of domain items has been removed
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (DomainItem item in eventArgs.EventArgs.OldItems)
                    {
                        UpdateDomainItemUsage(item, false);
                    }
                    break;
            }
        }
    }

    // Updates the plugin domain item usage on a domain item and a collection of it children
    private void UpdateDomainItemUsage(DomainItem domainItem, bool register)
    {
        // Checks if a domain item is either a comopnent or has a property of a custom type
        bool RegisterUsage(DomainItem item)
        {
            // Checks if the domain item is a component
            if (item is Component component)
            {
                UpdateComponentUsage(component, register);
            }
            // Checks if the domain item has a property of a custom type
            else if (item is CustomTypeProperty property)
            {
                UpdateCustomTypePropertyUsage(property, register);
            }

            return false;
        }

        // Try to register usage on the domain item itself
        RegisterUsage(domainItem);

        // Try to register usage on member domain items
        foreach (DomainItem childItem in domainItem.GetDescendants())
        {
            // Removing an item also releases the usage of every descendant.
            RegisterUsage(childItem);
        }
    }

    // Updates the plugin domain item usage of a custom type (CustomTypeProperty/Domain item).
    // Uses the current type reference of the CustomTypeProperty.
    private void UpdateCustomTypePropertyUsage(CustomTypeProperty customTypeProperty, bool register)
    {
        UpdateCustomTypePropertyUsage(customTypeProperty, customTypeProperty.TypeReference, register);
    }

    // Updates the plugin domain item usage of a custom type (CustomTypeProperty.
    // Uses a given type reference related to the CustomTypeProperty to load a plugin.
    private void UpdateCustomTypePropertyUsage(CustomTypeProperty customTypeProperty, ITypeReference propertyType, bool register)
    {
        // Null for custom types and for types no plugin provides; those are not tracked.
        PackageIdentity packageIdentity = GetFromPluginTypeCache(propertyType);

        // Currently a none plugin type is being used, so there is nothing to update
        if (packageIdentity is null)
        {
            return;
        }

        if (register)
        {
            // Register components using this plugin as being used
            RegisterDomainItemUsage(packageIdentity, customTypeProperty);
        }
        else
        {
            // Remove components using this plugin as being used
            UnregisterDomainItemUsage(packageIdentity, customTypeProperty);
        }
    }

    // Updates the plugin domain item usage of a component
    private void UpdateComponentUsage(Component component, bool register)
    {
        // Get the component type using the provided reverse look up
        Type componentType = component.GetComponentType();

        // Gets the packaage identity from the cache (or resolves it if not exists)
        PackageIdentity packageIdentity = GetFromComponentCache(componentType);

        // Unlike custom type properties, a component whose type no plugin provides throws instead
        // of being skipped.
        if (register)
        {
            // Register components using this plugin as being used
            RegisterDomainItemUsage(packageIdentity, component);
        }
        else
        {
            // Remove components using this plugin as being used
            UnregisterDomainItemUsage(packageIdentity, component);
        }
    }

    // Registers a plugin as being used by a component
    private void RegisterDomainItemUsage(PackageIdentity packageIdentity, DomainItem domainItem)
    {
        // No domain items currently using this plugin, so add it
        if (!pluginDomainItemIds.ContainsKey(packageIdentity))
        {
            pluginDomainItemIds.Add(packageIdentity, new HashSet<string>());
            // Raised only when a package goes from no users to one.
            PluginUseChanged?.Invoke(packageIdentity, true);
        }

        // Domain item isn't already registered as using the plugin, so register it
        if (!pluginDomainItemIds[packageIdentity].Contains(domainItem.Id))
        {
            pluginDomainItemIds[packageIdentity].Add(domainItem.Id);
        }
    }

    // Removes tracking of a plugin being used by a component
    private void UnregisterDomainItemUsage(PackageIdentity packageIdentity, DomainItem domainItem)
    {
        // Plugin is being tracked
        if (pluginDomainItemIds.ContainsKey(packageIdentity))
        {
            // Domain item is registered as using the plugin, so remove it
            if (pluginDomainItemIds[packageIdentity].Contains(domainItem.Id))
            {
                // Unregistering an item that was never registered leaves the set unchanged.
                pluginDomainItemIds[packageIdentity].Remove(domainItem.Id);
            }

            // Last domain item using this plugin is being removed, so remove plugin
            if (!pluginDomainItemIds[packageIdentity].Any())
            {
                pluginDomainItemIds.Remove(packageIdentity);
                // Raised only when the last user of the package goes.
                PluginUseChanged?.Invoke(packageIdentity, false);
            }
        }
    }

    // Gets a plugin from the cache, or resolves it from the plugin manager
    private PackageIdentity GetFromComponentCache(Type type)
    {
        // No entry in the cache, so get it from the plugin manager
        if (!componentTypePluginCache.TryGetValue(type, out PackageIdentity packageIdentity))
        {
            // Functions, then Services, then Types are searched, and the first descriptor whose
            // Type equals the component type wins.
            ItemDescriptor descriptor = pluginManager.Functions.Cast<ItemDescriptor>()
                                                        .Concat(pluginManager.Services)
                                                        .Concat(pluginManager.Types)
                                                        .FirstOrDefault(i => i.Type.Equals(type));

            if (descriptor is null)
            {
                throw new Exception("Cannot determine plugin from type " + type.FullName + ".");
            }

            // Add to cache and set as current result
            componentTypePluginCache.Add(type, descriptor.Plugin.Identity);

            packageIdentity = descriptor.Plugin.Identity;
        }

        return packageIdentity;
    }

    // Gets a plugin from the cache, or resolves it from the type
    private PackageIdentity GetFromPluginTypeCache(ITypeReference typeReference)
    {
        // Uncompiled list types are unwrapped to their content type, so an uncompiled list of
        // lists of X resolves to X. Compiled list types are looked up as they are.
        while (typeReference.IsList && !typeReference.IsCompiled)
        {
            typeReference = typeReference.GetEnumerableContentType();
        }

        switch (typeReference)
        {
            // Type is a custom type, not a plugin
            case Domain.CustomTypeReference.ICustomTypeReference:
                // Custom types never belong to a plugin.
                return null;
            // No entery in the cache, so get it from the plugin manager
            default:
                // Cached results are kept until Dispose. Lookups that find no descriptor are not
                // cached, so they rescan Types each time.
                if (!pluginTypePluginCache.TryGetValue(typeReference, out PackageIdentity packageIdentity))
                {
                    TypeItemDescriptor descriptor = pluginManager.Types.FirstOrDefault(t => t.TypeReference.Equals(typeReference));

                    if (descriptor is null)
                    {
                        return null;
                    }

                    // Add to cache and set as current result
                    pluginTypePluginCache.Add(typeReference, descriptor.Plugin.Identity);

                    packageIdentity = descriptor.Plugin.Identity;
                }

                return packageIdentity;
        }
    }
}
