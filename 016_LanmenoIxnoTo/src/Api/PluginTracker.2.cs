namespace Lanmeno.IxnoTo.API
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NuGet.Packaging.Core;
    using Lanmeno.Beltaro.Common.SDK.Manager;
    using Lanmeno.Beltaro.Domain;
    using Lanmeno.Beltaro.Plugin.Common;

    /// <summary>
    /// Tracks the use of plugins by a solution.
    /// </summary>
    internal class PluginTracker : IDisposable
    {
        private readonly ComponentManager componentManager;
        private readonly Dictionary<Type, PackageIdentity> componentTypePluginCache;
        private readonly Dictionary<ITypeReference, PackageIdentity> pluginTypePluginCache;
        private readonly Dictionary<PackageIdentity, HashSet<string>> pluginDomainItemIds;
        private IDisposable changesSubscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="PluginTracker" /> class.
        /// </summary>
        /// <param name="componentManager">Used to get information about the components provided by the plugins.</param>
        public PluginTracker(ComponentManager componentManager)
        {
            this.componentManager = componentManager ?? throw new ArgumentNullException(nameof(componentManager));

            this.componentTypePluginCache = new Dictionary<Type, PackageIdentity>();
            this.pluginTypePluginCache = new Dictionary<ITypeReference, PackageIdentity>();
            this.pluginDomainItemIds = new Dictionary<PackageIdentity, HashSet<string>>();
        }

        /// <summary>
        /// Fires whenever plugin use changes from unused to used or vice versa.
        /// </summary>
        public event OnPluginUseChanged PluginUseChanged;

        /// <summary>
        /// Releases all resources used by the tracker.
        /// </summary>
        public void Dispose()
        {
            this.componentTypePluginCache.Clear();
            this.pluginTypePluginCache.Clear();
            this.pluginDomainItemIds.Clear();
            // Only the subscription needs releasing. Clearing the maps raises no "unused" events
            // for packages still in use.
            this.changesSubscription?.Dispose();
            this.changesSubscription = null;
        }

        /// <summary>
        /// Populates the tracker with the existing state of the solution.
        /// </summary>
        /// <param name="solution">The existing solution.</param>
        public void PopulateFromExisting(Solution solution)
        {
            if (solution is null)
            {
                throw new ArgumentNullException(nameof(solution));
            }

            // The subscription starts before the existing solution is scanned, so a change raised
            // during the scan is handled too.
            this.changesSubscription = solution.PropertyChanges.Subscribe(this.HandlePropertyChange);
            this.UpdateDomainItemUsage(solution, true);
        }

        /// <summary>
        /// Handles a property change.
        /// </summary>
        /// <param name="args">The property change details.</param>
        private void HandlePropertyChange(PropertyChangedEventArgsBase args)
        {
            // Retyping a property moves its usage from the old type's package to the new one.
            // Unregister runs first, so a package is briefly unused when both types come from it.
            if (args.IsSingleProperty && args.Owner is CustomTypeProperty customTypeProperty && args.PropertyName == nameof(CustomTypeProperty.TypeReference))
            {
                SinglePropertyChangedEventArgs singlePropertyChangeDetails = args.AsSinglePropertyChangedEventArgs();
                if (singlePropertyChangeDetails.OldValue is ITypeReference oldPropertyType)
                {
                    this.UpdateCustomTypePropertyUsage(customTypeProperty, oldPropertyType, false);
                }

                if (singlePropertyChangeDetails.NewValue is ITypeReference newPropertyType)
                {
                    this.UpdateCustomTypePropertyUsage(customTypeProperty, newPropertyType, true);
                }
            }
            else if (args.IsCollectionProperty)
            {
                CollectionPropertyChangedEventArgs collectionPropertyChangeDetails = args.AsCollectionPropertyChangedEventArgs();

                // Only Add and Remove are handled. Replace, Move and Reset pass through without
                // updating usage.
                switch (collectionPropertyChangeDetails.EventArgs.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        foreach (DomainItem domainItem in collectionPropertyChangeDetails.EventArgs.NewItems)
                        {
                            this.UpdateDomainItemUsage(domainItem, true);
                        }

                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        foreach (DomainItem domainItem in collectionPropertyChangeDetails.EventArgs.OldItems)
                        {
                            this.UpdateDomainItemUsage(domainItem, false);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the tracker for a domain item and its children.
        /// </summary>
        /// <param name="domainItem">The domain item.</param>
        private void UpdateDomainItemUsage(DomainItem domainItem, bool register)
        {
            // Returning false from the visitor is used for every item, whether or not it was a
            // component or custom-type property.
            Func<DomainItem, bool> updateUsage = item =>
            {
                if (item is Component component)
                {
                    this.UpdateComponentUsage(component, register);
                }
                else if (item is CustomTypeProperty customTypeProperty)
                {
                    this.UpdateCustomTypePropertyUsage(customTypeProperty, register);
                }

                return false;
            };

            // The root item is handled here as well as its children, since it may itself be a
            // component or property.
            updateUsage(domainItem);
            domainItem.VisitChildren(updateUsage, true);
        }

        /// <summary>
        /// Updates the tracker for a custom type property.
        /// </summary>
        /// <param name="customTypeProperty">The custom type property.</param>
        private void UpdateCustomTypePropertyUsage(CustomTypeProperty customTypeProperty, bool register)
        {
            this.UpdateCustomTypePropertyUsage(customTypeProperty, customTypeProperty.TypeReference, register);
        }

        /// <summary>
        /// Updates the tracker for a custom type property.
        /// </summary>
        /// <param name="customTypeProperty">The custom type property.</param>
        /// <param name="propertyType">The type of the property.</param>
        private void UpdateCustomTypePropertyUsage(CustomTypeProperty customTypeProperty, ITypeReference propertyType, bool register)
        {
            PackageIdentity packageIdentity = this.GetFromPluginTypeCache(propertyType);
            if (packageIdentity is null)
            {
                return;
            }

            if (register)
            {
                this.RegisterDomainItemUsage(packageIdentity, customTypeProperty);
            }
            else
            {
                this.UnregisterDomainItemUsage(packageIdentity, customTypeProperty);
            }
        }

        /// <summary>
        /// Updates the tracker for a component.
        /// </summary>
        /// <param name="component">The component.</param>
        private void UpdateComponentUsage(Component component, bool register)
        {
            Type componentType = component.GetComponentType();

            // Components always resolve to a package or throw, unlike property types, which may
            // resolve to nothing.
            PackageIdentity packageIdentity = this.GetFromComponentCache(componentType);

            if (register)
            {
                this.RegisterDomainItemUsage(packageIdentity, component);
            }
            else
            {
                this.UnregisterDomainItemUsage(packageIdentity, component);
            }
        }

        private void RegisterDomainItemUsage(PackageIdentity packageIdentity, DomainItem domainItem)
        {
            // The first item for a package creates its set and raises "used" once. Later items for
            // the same package raise nothing.
            if (!this.pluginDomainItemIds.ContainsKey(packageIdentity))
            {
                this.pluginDomainItemIds.Add(packageIdentity, new HashSet<string>());

                this.PluginUseChanged?.Invoke(packageIdentity, true);
            }

            // Ids are kept in a set, so registering the same item twice counts it once. One
            // unregister then clears it.
            if (!this.pluginDomainItemIds[packageIdentity].Contains(domainItem.Id))
            {
                this.pluginDomainItemIds[packageIdentity].Add(domainItem.Id);
            }
        }

        private void UnregisterDomainItemUsage(PackageIdentity packageIdentity, DomainItem domainItem)
        {
            if (this.pluginDomainItemIds.ContainsKey(packageIdentity))
            {
                if (this.pluginDomainItemIds[packageIdentity].Contains(domainItem.Id))
                {
                    this.pluginDomainItemIds[packageIdentity].Remove(domainItem.Id);
                }

                // This runs even when the item was not in the set, so any empty set left for the
                // package is dropped and "unused" is raised. Pairs of register and unregister for
                // one item balance out; unregistering an item that was never registered has no
                // effect on other items.
                if (!this.pluginDomainItemIds[packageIdentity].Any())
                {
                    this.pluginDomainItemIds.Remove(packageIdentity);

                    this.PluginUseChanged?.Invoke(packageIdentity, false);
                }
            }
        }

        /// <summary>
        /// Checks the cache for the plugin that is providing the requested component.
        /// </summary>
        /// <param name="componentType">The component.</param>
        /// <returns>Returns information about the plugin providing the component.</returns>
        private PackageIdentity GetFromComponentCache(Type componentType)
        {
            if (!this.componentTypePluginCache.TryGetValue(componentType, out PackageIdentity packageIdentity))
            {
                // Functions, services and types are searched in that order, and the first
                // descriptor whose type matches wins. The result is cached by type, so later
                // lookups skip the search.
                ItemDescriptor component = this.componentManager.Functions.Cast<ItemDescriptor>().Concat(this.componentManager.Services).Concat(this.componentManager.Types)
                    .FirstOrDefault(i => i.Type.Equals(componentType));
                if (component is null)
                {
                    // A component type that no loaded plugin provides is treated as an error
                    // rather than being ignored.
                    throw new Exception("Cannot determine plugin from type " + componentType.FullName + ".");
                }

                packageIdentity = component.Plugin.Identity;

                this.componentTypePluginCache.Add(componentType, packageIdentity);
            }

            return packageIdentity;
        }

        /// <summary>
        /// Checks the cache for the plugin that is providing the requested type.
        /// </summary>
        /// <param name="typeReference">The type reference.</param>
        /// <returns>Returns information about the plugin providing the type.</returns>
        private PackageIdentity GetFromPluginTypeCache(ITypeReference typeReference)
        {
            // List types are unwrapped down to their element type, so a list of lists of a plugin
            // type counts as a use of that plugin.
            while (typeReference is Plugin.Common.Types.ListTypeReference listTypeReference)
            {
                typeReference = listTypeReference.GetEnumerableContentType();
            }

            // Custom types are defined in the solution, not by a plugin, so they add no package
            // usage.
            if (typeReference is CustomTypeReference)
            {
                return null;
            }

            if (!this.pluginTypePluginCache.TryGetValue(typeReference, out PackageIdentity packageIdentity))
            {
                TypeItemDescriptor typeInfo = this.componentManager.Types.FirstOrDefault(t => t.TypeReference.Equals(typeReference));
                if (typeInfo is null)
                {
                    // A type with no provider is not cached, so each later call repeats the
                    // search.
                    return null;
                }

                packageIdentity = typeInfo.Plugin.Identity;

                this.pluginTypePluginCache.Add(typeReference, packageIdentity);
            }

            return packageIdentity;
        }

        /// <summary>
        /// Called when a plugin use is changed.
        /// </summary>
        /// <param name="packageIdentity">The ID of the plugin.</param>
        /// <param name="add">True if a plugin use was added, false if one was removed.</param>
        public delegate void OnPluginUseChanged(PackageIdentity packageIdentity, bool add);
    }
}
