/*
 * Maps a loaded solution and the component manager's plugins in use into the converter's data
 * records, and materialises every collection with ToArray. Conversion recurses in two places. A
 * function's execution paths hold their own functions, which go back through the function Convert.
 * A type reference's list item or property types go back through the type-reference Convert. That
 * Convert tries its cases in order: custom type, then list, then compiled type, then a type built
 * from properties. So a compiled list type becomes a ListItemType entry, never a TypeName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Data = Lanmeno.Beltaro.Beltaro5.Data;

namespace Lanmeno.Beltaro.Beltaro5.Loader.Extensions
{
    /// <summary>
    /// Turns a loaded solution into the data the converter reads. Projects and folders are not
    /// kept: processes, services and custom types are listed by solution, each with its id, so that
    /// the references between them can be restored. Values keep their type name, and expressions
    /// and type references are marked as such.
    /// </summary>
    internal static class SolutionExtensions
    {
        /// <summary>
        /// Each setting carries the solution's DefaultValue as its value. Packages keep only the id
        /// of each external plugin in use. Processes and services are gathered with
        /// GetDescendantsOfType, so they are found wherever they sit in the tree. A service gets
        /// two lists: the event definitions from its data, and its service events. Each service
        /// event takes its EventId from the event's Key and converts its own functions.
        /// </summary>
        public static Data.Solution Convert(this Solution solution, ComponentManager componentManager) => new()
        {
            Name = solution.Name,
            Packages = componentManager.ExternalPluginsInUse.Select(p => new Data.Package { Id = p.Id }).ToArray(),
            Settings = solution.Settings.Select(s => new Data.Setting
            {
                Name = s.Name,
                TypeReference = s.TypeReference.Convert(),
                Value = s.DefaultValue,
                Secret = s.Secret
            }).ToArray(),
            CustomTypes = solution.AllCustomTypes.Select(t => new Data.CustomType
            {
                Id = t.Id,
                Name = t.Name,
                Properties = t.Properties.Select(p => new Data.TypeProperty { Name = p.Name, Type = p.TypeReference.Convert() }).ToArray()
            }).ToArray(),
            Processes = solution.GetDescendantsOfType<Process>().Select(p => new Data.SolutionProcess
            {
                Id = p.Id,
                Name = p.Name,
                Functions = p.Functions.Convert()
            }).ToArray(),
            Services = solution.GetDescendantsOfType<Service>().Select(s => new Data.Service
            {
                Name = s.Name,
                TypeFullName = s.GetComponentType().FullName,
                Data = new Data.ServiceData
                {
                    Properties = s.Data.Properties.Convert(),
                    Events = s.Data.Events.Select(e => new Data.EventData
                    {
                        Id = e.Id,
                        Name = e.Name,
                        ResultType = e.ResultType.Convert(),
                        DataType = e.DataType.Convert()
                    }).ToArray()
                },
                ServiceEvents = s.Events.Select(e => new Data.ServiceEvent
                {
                    Id = e.Id,
                    Name = e.Name,
                    EventId = e.Key,
                    Functions = e.Functions.Convert()
                }).ToArray()
            }).ToArray()
        };

        /// <summary>
        /// This method is recursive: each execution path's Functions come back through it, so
        /// functions nested under paths are converted at every depth. IsObsolete looks for
        /// ObsoleteAttribute on the component type, and the true argument makes it include
        /// inherited attributes. IterationHint is written as its ToString text.
        /// </summary>
        private static Data.Function[] Convert(this IEnumerable<Function> functions) => functions.Select(f => new Data.Function
        {
            Name = f.Name,
            TypeFullName = f.GetComponentType().FullName,
            IsObsolete = f.GetComponentType().IsDefined(typeof(ObsoleteAttribute), true),
            Data = new Data.FunctionData
            {
                Properties = f.Data.Properties.Convert(),
                Output = f.Data.Output.Convert(),
                ExecutionPaths = f.ExecutionPaths.Select(p => new Data.ExecutionPathData
                {
                    Key = p.Key,
                    Name = p.Name,
                    Result = p.Output.Convert(),
                    IterationHint = p.IterationHint.ToString(),
                    Functions = p.Functions.Convert()
                }).ToArray()
            }
        }).ToArray();

        /// <summary>
        /// Examples of what ConvertValue returns: null becomes an empty PropertyDataValue. A C#
        /// expression becomes a string-typed value holding the expression text, with
        /// IsCSharpExpression set. A plain int 5 keeps Value 5, with the int's assembly-qualified
        /// name as ValueType. Expressions are matched before type references, and anything else is
        /// passed through unchanged.
        /// </summary>
        private static Data.PropertyData[] Convert(this IEnumerable<ImmutablePropertyData> properties) => properties.Select(p => new Data.PropertyData
        {
            Id = p.Id,
            Value = ConvertValue(p.Value),
            TypeReference = p.TypeReference.Convert(),
            ValueUsage = p.ValueUsage.ToString(),
            IsVisible = p.IsVisible
        }).ToArray();

        /// <summary>
        /// No value has no value type. An expression is its text; a type reference is written as
        /// the converter's type reference.
        /// </summary>
        private static Data.PropertyDataValue ConvertValue(object value) => value switch
        {
            null => new Data.PropertyDataValue(),
            CSharpExpression expression => new Data.PropertyDataValue
            {
                ValueType = typeof(string).AssemblyQualifiedName,
                Value = expression.GetExpression(),
                IsCSharpExpression = true
            },
            JSONExpression expression => new Data.PropertyDataValue
            {
                ValueType = typeof(string).AssemblyQualifiedName,
                Value = expression.GetExpression(),
                IsJsonExpression = true
            },
            ITypeReference typeReference => new Data.PropertyDataValue
            {
                ValueType = typeof(Data.TypeReference).AssemblyQualifiedName,
                Value = typeReference.Convert(),
                IsTypeReference = true
            },
            _ => new Data.PropertyDataValue { ValueType = value.GetType().AssemblyQualifiedName, Value = value }
        };

        /// <summary>
        /// A compiled type keeps the name it was stored under, which the converter maps: a type of
        /// the previous version's assemblies or plugins need not load here.
        /// </summary>
        private static Data.TypeReference Convert(this ITypeReference typeReference) => typeReference switch
        {
            null => null,
            CustomTypeReference customTypeReference => new Data.TypeReference { CustomTypeId = customTypeReference.Id },
            { IsList: true } => new Data.TypeReference { ListItemType = typeReference.GetEnumerableContentType().Convert() },
            { IsCompiled: true } => new Data.TypeReference { TypeName = typeReference.Id },
            _ => new Data.TypeReference
            {
                Properties = typeReference.GetProperties().Select(p => new Data.TypeProperty { Name = p.Name, Type = p.TypeReference.Convert() }).ToArray()
            }
        };
    }
}
