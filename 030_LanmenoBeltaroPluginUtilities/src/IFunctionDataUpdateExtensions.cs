using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Utilities
{
    /// <summary>
    /// Contains extension methods to assist with function data updating.
    /// </summary>
    public static class IFunctionDataUpdateExtensions
    {
        /// <summary>
        /// Searches the function data for the property with the specified ID.
        /// </summary>
        /// <param name="data">The function data to search.</param>
        /// <param name="id">The property identifier.</param>
        /// <returns>The property if it is found; otherwise null.</returns>
        public static IPropertyData FindPropertyById(this IFunctionData data, string id)
        {
            return data.Properties.FindPropertyById(id);
        }

        /// <summary>
        /// Searches the function data for the property with the specified name.
        /// </summary>
        /// <param name="data">The function data to search.</param>
        /// <param name="name">The property name.</param>
        /// <returns>The property if it is found; otherwise null.</returns>
        public static IPropertyData FindPropertyByName(this IFunctionData data, string name)
        {
            return data.Properties.FindPropertyByName(name);
        }

        /// <summary>
        /// Searches the function data for the execution path with the specified key.
        /// </summary>
        /// <param name="data">The function data to search.</param>
        /// <param name="key">The execution path key.</param>
        /// <returns>The execution path if it is found; otherwise null.</returns>
        public static IExecutionPathData FindExecutionPathByKey(this IFunctionData data, string key)
        {
            key.Validate(nameof(key));
            return data.ExecutionPaths.Values.SingleOrDefault(p => p.Key == key);
        }

        /// <summary>
        /// Adds the given property to the function data.
        /// </summary>
        /// <param name="data">The function data to update.</param>
        /// <param name="property">The property to add.</param>
        /// <returns>An updated version of the function data.</returns>
        public static IFunctionData AddProperty(this IFunctionData data, IPropertyData property)
        {
            return new UpdatedFunctionData
            {
                Properties = data.Properties.AddProperty(property),
                ExecutionPaths = data.ExecutionPaths,
                Output = data.Output,
                Version = data.Version
            };
        }

        /// <summary>
        /// Removes the given property from the function data.
        /// </summary>
        /// <param name="data">The function data to update.</param>
        /// <param name="property">The property to remove.</param>
        /// <returns>An updated version of the function data.</returns>
        public static IFunctionData RemoveProperty(this IFunctionData data, IPropertyData property)
        {
            return new UpdatedFunctionData
            {
                Properties = data.Properties.RemoveProperty(property),
                ExecutionPaths = data.ExecutionPaths,
                Output = data.Output,
                Version = data.Version
            };
        }

        /// <summary>
        /// Performs the specified updates to a property in the given function data, keeping its visibility and value usage.
        /// </summary>
        /// <param name="data">The function data containing the property to update.</param>
        /// <param name="property">The property to update.</param>
        /// <param name="id">The new property identifier. Pass the existing identifier to leave it unmodified.</param>
        /// <param name="name">The new property name. Pass the existing name to leave it unmodified.</param>
        /// <param name="typeReference">The new property type reference. Pass the existing type reference to leave it unmodified.</param>
        /// <param name="value">The new value of the property. This always replaces the existing value.</param>
        /// <returns>An updated version of the function data.</returns>
        public static IFunctionData UpdateProperty(this IFunctionData data, IPropertyData property, string id, string name, ITypeReference typeReference, object value)
        {
            property.Validate(nameof(property));
            return data.UpdateProperty(property, id, name, typeReference, value, property.IsVisible, property.ValueUsage);
        }

        /// <summary>
        /// Performs the specified updates to a property in the given function data.
        /// </summary>
        /// <param name="data">The function data containing the property to update.</param>
        /// <param name="property">The property to update.</param>
        /// <param name="id">The new property identifier. Pass the existing identifier to leave it unmodified.</param>
        /// <param name="name">The new property name. Pass the existing name to leave it unmodified.</param>
        /// <param name="typeReference">The new property type reference. Pass the existing type reference to leave it unmodified.</param>
        /// <param name="value">The new value of the property. This always replaces the existing value.</param>
        /// <param name="isVisible">The new property visibilty state. Pass the existing value to leave it unmodified.</param>
        /// <param name="valueUsage">The new value usage option. Pass the existing value to leave it unmodifed.</param>
        /// <returns>An updated version of the function data.</returns>
        public static IFunctionData UpdateProperty(this IFunctionData data, IPropertyData property, string id, string name, ITypeReference typeReference, object value, bool isVisible, ValueUseOption valueUsage)
        {
            return new UpdatedFunctionData
            {
                Properties = data.Properties.UpdateProperty(property, id, name, typeReference, value, isVisible, valueUsage),
                ExecutionPaths = data.ExecutionPaths,
                Output = data.Output,
                Version = data.Version
            };
        }

        /// <summary>
        /// Performs the specified updates to an execution path in the given function data.
        /// </summary>
        /// <param name="data">The function data containing the execution path to update.</param>
        /// <param name="executionPath">The execution path to update.</param>
        /// <param name="key">The new key. Pass the existing key to leave it unmodified.</param>
        /// <param name="name">The new name. Pass the existing name to leave it unmodified.</param>
        /// <param name="output">The new output type. Pass the existing output type to leave it unmodified.</param>
        /// <param name="iterationHint">The new iteration hint. Pass the existing hint to leave it unmodified.</param>
        /// <returns>An updated version of the function data.</returns>
        public static IFunctionData UpdateExecutionPath(this IFunctionData data, IExecutionPathData executionPath, string key, string name, ITypeReference output, IterationHint iterationHint)
        {
            executionPath.Validate(nameof(executionPath));
            key.Validate(nameof(key));
            if (data.FindExecutionPathByKey(executionPath.Key) == null)
                throw new Exception($"Execution path with key [{executionPath.Key}] does not exist.");

            var newExecutionPath = new ExecutionPath { Key = key, Name = name, Output = output, IterationHint = iterationHint };
            // The updated path takes the place of the old one, so the path order is kept.
            var executionPaths = data.ExecutionPaths.Values
                .Select(p => p.Key == executionPath.Key ? newExecutionPath : p)
                .ToDictionary(p => p.Key, p => p);

            return new UpdatedFunctionData
            {
                Properties = data.Properties,
                ExecutionPaths = executionPaths,
                Output = data.Output,
                Version = data.Version
            };
        }
    }

    /// <summary>
    /// Contains the result of an updated function data.
    /// </summary>
    internal class UpdatedFunctionData : IFunctionData
    {
        /// <summary>
        /// Gets the function's properties, keyed on property ID.
        /// </summary>
        public IReadOnlyDictionary<string, IPropertyData> Properties { get; set; }

        /// <summary>
        /// Gets the function's execution paths, keyed on execution path key.
        /// </summary>
        public IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths { get; set; }

        /// <summary>
        /// Gets the output type of the function.
        /// </summary>
        public ITypeReference Output { get; set; }

        /// <summary>
        /// The version of the function.
        /// </summary>
        public string Version { get; set; }
    }
}
