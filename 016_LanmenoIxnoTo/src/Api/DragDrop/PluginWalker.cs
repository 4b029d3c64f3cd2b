/*
 * Works out which plugins a domain item depends on by walking the item tree: containers recurse
 * into their children, processes and service events into parameters, results and nested functions,
 * services into events and service functions, and custom types into properties. Every visit adds
 * descriptors to one shared set, which is returned when the walk ends. Type references are
 * resolved against the plugin manager's installed types through the type-reference extension.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.DragDrop.Extensions;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.IxnoTo.Api.DragDrop
{
    internal class PluginWalker
    {
        private readonly PluginManager pluginManager;
        private readonly HashSet<PluginDescriptor> pluginDescriptors;

        private PluginWalker(PluginManager pluginManager)
        {
            this.pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
            this.pluginDescriptors = new HashSet<PluginDescriptor>();
        }

        /// <summary>
        /// A new walker is built for each call, so the returned set holds only this item's plugins,
        /// with duplicates collapsed by the HashSet.
        /// </summary>
        public static IEnumerable<PluginDescriptor> GetRequiredPlugins(DomainItem item, PluginManager pluginManager)
        {
            var walker = new PluginWalker(pluginManager);
            walker.GetItemPlugins(item);
            return walker.pluginDescriptors;
        }

        private void GetItemPlugins(DomainItem item)
        {
            // Cases are tested in order, so an item that matches more than one pattern takes the
            // first. A null item matches no pattern and reaches the exception.
            switch (item)
            {
                case ItemContainer itemContainer:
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
                case ServiceFunction serviceFunction:
                    GetServiceFunctionPlugins(serviceFunction);
                    break;
                case CustomType customType:
                    GetCustomTypePlugins(customType);
                    break;
                default:
                    throw new Exception("Unknown type \"" + (item?.GetType()?.FullName ?? "null") + "\".");
            }
        }

        private void GetItemContainerPlugins(ItemContainer itemContainer)
        {
            foreach (var child in itemContainer.Items)
                GetItemPlugins(child);
        }

        private void GetProcessBasePlugins(ProcessBase processBase)
        {
            GetTypeReferencePlugins(processBase.Parameters);
            GetTypeReferencePlugins(processBase.Result);
            GetFunctionContainerPlugins(processBase);
        }

        private void GetFunctionContainerPlugins(FunctionContainer functionContainer)
        {
            foreach (var function in functionContainer.Functions)
                GetFunctionPlugins(function);
        }

        private void GetFunctionPlugins(Function function)
        {
            var functionType = function.GetComponentType();
            // The function's component type is searched among both function and type descriptors.
            // First throws when nothing matches, so a function whose plugin is not installed
            // aborts the whole walk.
            var functionDescriptor = pluginManager.Functions.Concat(pluginManager.Types).First(f => f.Type == functionType).Plugin;
            pluginDescriptors.Add(functionDescriptor);

            GetTypeReferencePlugins(function.Result);

            // Each execution path adds its result type and recurses into its own functions, so
            // nested function chains are covered at any depth.
            foreach (var executionPath in function.ExecutionPaths)
                GetExecutionPathPlugins(executionPath);
        }

        private void GetExecutionPathPlugins(ExecutionPath executionPath)
        {
            GetTypeReferencePlugins(executionPath.Result);
            GetFunctionContainerPlugins(executionPath);
        }

        private void GetServicePlugins(Service service)
        {
            var serviceType = service.GetComponentType();
            // Services are matched only against service descriptors, and First throws when none
            // matches.
            var serviceDescriptor = pluginManager.Services.First(s => s.Type == serviceType).Plugin;
            pluginDescriptors.Add(serviceDescriptor);

            foreach (var @event in service.Events)
                GetProcessBasePlugins(@event);
            foreach (var serviceFunction in service.ServiceFunctions)
                GetServiceFunctionPlugins(serviceFunction);
        }

        private void GetServiceFunctionPlugins(ServiceFunction serviceFunction)
        {
            GetTypeReferencePlugins(serviceFunction.Parameters);
            GetTypeReferencePlugins(serviceFunction.Result);
        }

        private void GetCustomTypePlugins(CustomType customType)
        {
            foreach (var property in customType.Properties)
                GetTypeReferencePlugins(property.TypeReference);
        }

        private void GetTypeReferencePlugins(ITypeReference typeReference)
        {
            // A missing parameters, result or property reference adds nothing.
            if (typeReference == null)
                return;

            // All installed type descriptors are passed in, and the extension returns the plugins
            // for this type and for every type reachable through list contents and properties.
            foreach (var plugin in typeReference.GetRequiredPlugins(pluginManager.Types))
                pluginDescriptors.Add(plugin);
        }
    }
}
