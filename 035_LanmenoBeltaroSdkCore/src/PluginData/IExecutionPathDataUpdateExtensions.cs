/*
 * Gives execution-path dictionaries find, add, replace and update operations that match on each
 * value's Id or Name rather than on the keys. Lookups go through SingleOrDefault, so a duplicate
 * Id or Name among the values throws, and every change rebuilds a dictionary keyed on Id. Updates
 * build ExecutionPathData, which carries Order and the control-flow flag alongside the fields the
 * designer edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
  /// <summary>
  /// Finds and updates execution paths in a dictionary keyed on path id. Each update returns a new dictionary and
  /// leaves the given one as it was.
  /// </summary>
  internal static class IExecutionPathDataUpdateExtensions
  {
    public static bool TryFindExecutionPathById(this IReadOnlyDictionary<string, IExecutionPathData> data, string id, out IExecutionPathData executionPath)
    {
      executionPath = data.FindExecutionPathById(id);
      return executionPath != null;
    }

    public static bool TryFindExecutionPathByName(this IReadOnlyDictionary<string, IExecutionPathData> data, string name, out IExecutionPathData executionPath)
    {
      executionPath = data.FindExecutionPathByName(name);
      return executionPath != null;
    }

    public static IExecutionPathData FindExecutionPathById(this IReadOnlyDictionary<string, IExecutionPathData> data, string id)
    {
      id.Validate(nameof(id));
      return data.Values.SingleOrDefault(e => e.Id == id);
    }

    public static IExecutionPathData FindExecutionPathByName(this IReadOnlyDictionary<string, IExecutionPathData> data, string name)
    {
      name.Validate(nameof(name));
      // Two paths with one name make this throw instead of choosing either.
      return data.Values.SingleOrDefault(e => e.Name == name);
    }

    public static IReadOnlyDictionary<string, IExecutionPathData> AddExecutionPath(this IReadOnlyDictionary<string, IExecutionPathData> data, IExecutionPathData executionPath)
    {
      executionPath.Validate(nameof(executionPath));
      if (data.FindExecutionPathById(executionPath.Id) != null)
        throw new Exception($"Execution path with id [{executionPath.Id}] already exists.");
      // No Order is assigned here; the added path keeps whatever Order it already carries.
      return data.Values.Append(executionPath).ToDictionary(e => e.Id, e => e);
    }

    public static IReadOnlyDictionary<string, IExecutionPathData> ReplaceExecutionPath(this IReadOnlyDictionary<string, IExecutionPathData> data, IExecutionPathData oldPath, IExecutionPathData newPath)
    {
      oldPath.Validate(nameof(oldPath));
      newPath.Validate(nameof(newPath));

      if (!data.TryFindExecutionPathById(oldPath.Id, out IExecutionPathData foundPath))
        throw new Exception($"Execution path with id [{oldPath.Id}] does not exist.");

      // Except removes the stored path using the default equality of the values, and then the new
      // path is appended. Reusing the old Id works, but an Id held by another remaining path makes
      // ToDictionary throw.
      return data.Values.Except(Enumerable.Repeat(foundPath, 1)).Append(newPath).ToDictionary(e => e.Id, e => e);
    }

    /// <summary>
    /// The updated path keeps its order; a null constitutesControlFlow keeps the path's current value.
    /// </summary>
    public static IReadOnlyDictionary<string, IExecutionPathData> UpdateExecutionPath(this IReadOnlyDictionary<string, IExecutionPathData> data, IExecutionPathData executionPath, string id, string name, ITypeReference result, IterationHint iterationHint, bool? constitutesControlFlow)
    {
      executionPath.Validate(nameof(executionPath));
      id.Validate(nameof(id));
      name.Validate(nameof(name));
      // Order and the fallback flag come from the executionPath argument, not from the stored
      // entry found by its Id, so a caller passing an older object with the same Id carries that
      // object's values forward. For example, a null flag with executionPath holding true yields
      // true.
      return data.ReplaceExecutionPath(executionPath, new ExecutionPathData(id, name, result, executionPath.Order, iterationHint, constitutesControlFlow ?? executionPath.ConstitutesControlFlow));
    }
  }
}
