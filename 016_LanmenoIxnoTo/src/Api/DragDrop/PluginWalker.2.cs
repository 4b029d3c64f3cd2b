using System;
using System.Collections.Generic;
using System.Linq;
using NuGet.Packaging.Core;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.API.DragDrop.Extensions;
using Lanmeno.Beltaro.Domain;
using IItemContainer = Lanmeno.Beltaro.Domain.ItemContainer;

namespace Lanmeno.IxnoTo.API.DragDrop
{
    /// <summary>
    /// A class capable of getting all the plugin descriptors
    /// that "are required by" a domain item.
    /// </summary>
    /// <remarks>
    /// Processes, functions etc. all require plugins for their components
    /// and the types they use.
    /// Folders require plugins when any of their children do.
    /// </remarks>
    internal class PluginWalker
    {
        private readonly ComponentManager componentManager;
        private readonly HashSet<PluginDescriptor> pluginDescriptors;

        /// <summary>
        /// Creates a new <see cref="PluginWalker"/>.
        /// </summary>
        /// <param name="componentManager">
        /// A ComponentManager.
        /// </param>
        private PluginWalker(ComponentManager componentManager)
        {
            this.componentManager = componentManager ?? throw new ArgumentNullException(nameof(componentManager));
            pluginDescriptors = new HashSet<PluginDescriptor>();
        }

        /// <summary>
        /// Get all the plugin descriptors that are required by a domain item.
        /// </summary>
        /// <param name="item">
        /// A domain item.
        /// </param>
        /// <param name="componentManager">
        /// A <see cref="ComponentManager"/> instance.
        /// </param>
        /// <returns>
        /// All the plugin descriptors that are required by the domain item.
        /// </returns>
        public static IEnumerable<PluginDescriptor> GetRequiredPlugins(DomainItem item, ComponentManager componentManager)
        {
            // Each call uses a fresh walker, so descriptors never carry over from one request to
            // the next.
            PluginWalker pluginWalker = new PluginWalker(componentManager);
            pluginWalker.GetItemPlugins(item);
            // Built-in plugins are dropped, and descriptors are grouped by package identity so
            // that two descriptor objects for the same id and version yield one entry, the first
            // found. Because the query is deferred, the filter runs each time the result is
            // enumerated, but the walk itself has already finished.
            return from pd in pluginWalker.pluginDescriptors
                   where !pd.IsBuiltIn
                   group pd by pd.Identity into pluginGroup
                   select pluginGroup.First();
        }

        /// <summary>
        /// Get plugin descriptors that are required by a domain item.
        /// </summary>
        /// <param name="item">
        /// A domain item.
        /// </param>
        private void GetItemPlugins(DomainItem item)
        {
            // The container case comes first, so any item that is an item container is walked
            // through its children even if it also matches a later type. Null and unlisted types
            // fall to the default branch and throw.
            switch (item)
            {
                case IItemContainer itemContainer:
                    GetItemContainerPlugins(itemContainer);
                    break;
                case Process process:
                    GetProcessBasePlugins(process);
                    break;
                case Function function:
                    GetFunctionPlugins(function);
                    break;
                case Service service:
                    GetServicePlugins(service);
                    break;
                case CustomType customType:
                    GetCustomTypePlugins(customType);
                    break;
                default:
                    // The message reports "null" when the item is null, because the
                    // null-conditional operators stop before GetType can throw.
                    throw new Exception($"Unknown type \"{item?.GetType()?.FullName ?? "null"}\".");
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by an item container.
        /// </summary>
        /// <param name="itemContainer">
        /// An item container.
        /// </param>
        private void GetItemContainerPlugins(IItemContainer itemContainer)
        {
            foreach (DomainItem item in itemContainer.Items)
            {
                GetItemPlugins(item);
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by a process base.
        /// </summary>
        /// <param name="processBase">
        /// A process base.
        /// </param>
        private void GetProcessBasePlugins(ProcessBase processBase)
        {
            // Input and Output are read without null checks, so a process base missing either one
            // throws here.
            GetCustomTypePlugins(processBase.Input);
            GetCustomTypePlugins(processBase.Output);
            GetFunctionContainerPlugins(processBase);
        }

        /// <summary>
        /// Get plugin descriptors that are required by a function container.
        /// </summary>
        /// <param name="functionContainer">
        /// A function container.
        /// </param>
        private void GetFunctionContainerPlugins(FunctionContainer functionContainer)
        {
            foreach (Function function in functionContainer.Functions)
            {
                GetFunctionPlugins(function);
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by a function.
        /// </summary>
        /// <param name="function">
        /// A function.
        /// </param>
        private void GetFunctionPlugins(Function function)
        {
            var functionType = function.GetComponentType();
            // The component type is looked up among functions first and then among types. First
            // throws when neither list has a descriptor for it, so an unregistered component
            // aborts the whole walk.
            var functionDescriptor = componentManager.Functions.Concat(componentManager.Types).First(f => f.Type == functionType);
            var pluginDescriptor = functionDescriptor.Plugin;
            pluginDescriptors.Add(pluginDescriptor);
            // The function's own plugin is only part of what it needs; the plugins behind its
            // output type and its nested functions are gathered too.
            GetTypeReferencePluginDescriptors(function.Output);
            foreach (ExecutionPath executionPath in function.ExecutionPaths)
            {
                // Execution paths hold functions, and those functions hold execution paths, so the
                // recursion goes as deep as the nesting does.
                GetExecutionPathPlugins(executionPath);
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by an execution path.
        /// </summary>
        /// <param name="executionPath">
        /// An execution path.
        /// </param>
        private void GetExecutionPathPlugins(ExecutionPath executionPath)
        {
            GetTypeReferencePluginDescriptors(executionPath.Output);
            GetFunctionContainerPlugins(executionPath);
        }

        /// <summary>
        /// Get plugin descriptors that are required by a service.
        /// </summary>
        /// <param name="service">
        /// A service.
        /// </param>
        private void GetServicePlugins(Service service)
        {
            var serviceType = service.GetComponentType();
            // Services are looked up only in the registered services. An unregistered service type
            // throws from First.
            var serviceDescriptor = componentManager.Services.First(s => s.Type == serviceType);
            var pluginDescriptor = serviceDescriptor.Plugin;
            pluginDescriptors.Add(pluginDescriptor);
            foreach (ServiceEvent serviceEvent in service.Events)
            {
                // Each event is walked as a process base, so its input, output and nested
                // functions add their plugins.
                GetProcessBasePlugins(serviceEvent);
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by a custom type.
        /// </summary>
        /// <param name="customType">
        /// A custom type.
        /// </param>
        private void GetCustomTypePlugins(CustomType customType)
        {
            foreach (CustomTypeProperty customTypeProperty in customType.Properties)
            {
                GetTypeReferencePluginDescriptors(customTypeProperty.TypeReference);
            }
        }

        /// <summary>
        /// Get plugin descriptors that are required by a type reference.
        /// </summary>
        /// <param name="typeReference">
        /// A type reference.
        /// </param>
        private void GetTypeReferencePluginDescriptors(Plugin.Common.ITypeReference typeReference)
        {
            // Resolving which plugins a type reference needs is left to the registered types.
            // Every result is added here, and built-in plugins are filtered out only at the end.
            foreach (PluginDescriptor pluginDescriptor in typeReference.GetRequiredPlugins(componentManager.Types))
            {
                pluginDescriptors.Add(pluginDescriptor);
            }
        }
    }
}
