using System;
using System.Collections.Generic;
using System.Text;
using Lanmeno.Beltaro.Convert.Api.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using BeltaroExportedDataTypeData = Lanmeno.Beltaro.Beltaro5.Data.ExecutionPathData;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

/// <summary>
/// Converts a single execution path. The caller supplies Order because the old data does not hold
/// it here.
/// </summary>
public static class ExecutionPathDataExtensions
{
    /// <summary>
    /// Creates a new instance of the Beltaro 2019 data model from Beltaro 5 data.
    /// </summary>
    /// <param name="executionPathData">The execution path data.</param>
    /// <param name="order">The order of the execution path.</param>
    /// <param name="domainFunction">The function the execution path belongs to.</param>
    /// <param name="customTypeMap">The map of custom type id.</param>
    /// <param name="processMap">The map of process id.</param>
    /// <returns>The converted object.</returns>
    public static ExecutionPathData Convert(
        this BeltaroExportedDataTypeData executionPathData,
        int order,
        Function domainFunction,
        IReadOnlyDictionary<string, CustomType> customTypeMap,
        IReadOnlyDictionary<string, ProcessBase> processMap)
        => new()
        {
            Id = executionPathData.Key,
            Name = executionPathData.Name,
            Result = executionPathData.Result.Convert(domainFunction.TypeRegister, customTypeMap, processMap),
            IterationHint = Enum.Parse<IterationHint>(executionPathData.IterationHint),
            Order = order,
        };
}
