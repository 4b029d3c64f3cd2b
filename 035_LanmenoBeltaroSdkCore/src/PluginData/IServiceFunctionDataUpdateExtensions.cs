/*
 * Treats a dictionary of service functions as immutable data: lookups scan its values by Id or
 * Name, and every change returns a newly built dictionary keyed by Id. Add rejects a duplicate id
 * or name. Replace removes the entry found by the old Id and appends the new one. Update builds a
 * ServiceFunctionData from the given parts and then goes through Replace. Arguments pass through
 * Validate first, so nulls and empty strings throw before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

namespace Lanmeno.Beltaro.Sdk.Core.PluginData
{
  internal static class IServiceFunctionDataUpdateExtensions
  {
    public static bool TryFindServiceFunctionById(this IReadOnlyDictionary<string, IServiceFunctionData> data, string id, out IServiceFunctionData serviceFunction)
    {
      // The Try variants wrap the Find methods, so a null or empty id or name still throws rather
      // than returning false.
      serviceFunction = data.FindServiceFunctionById(id);
      return serviceFunction != null;
    }

    public static bool TryFindServiceFunctionByName(this IReadOnlyDictionary<string, IServiceFunctionData> data, string name, out IServiceFunctionData serviceFunction)
    {
      serviceFunction = data.FindServiceFunctionByName(name);
      return serviceFunction != null;
    }

    public static IServiceFunctionData FindServiceFunctionById(this IReadOnlyDictionary<string, IServiceFunctionData> data, string id)
    {
      id.Validate("id");
      // Scans the values instead of using the key and matches on Id; SingleOrDefault returns null
      // on no match and throws if two values share the Id.
      return data.Values.SingleOrDefault(e => e.Id == id);
    }

    public static IServiceFunctionData FindServiceFunctionByName(this IReadOnlyDictionary<string, IServiceFunctionData> data, string name)
    {
      name.Validate("name");
      return data.Values.SingleOrDefault(e => e.Name == name);
    }

    public static IReadOnlyDictionary<string, IServiceFunctionData> AddServiceFunction(this IReadOnlyDictionary<string, IServiceFunctionData> data, IServiceFunctionData serviceFunction)
    {
      serviceFunction.Validate(nameof(serviceFunction));

      if (data.FindServiceFunctionById(serviceFunction.Id) != null)
        throw new Exception($"Service function with id [{serviceFunction.Id}] already exists.");
      if (data.FindServiceFunctionByName(serviceFunction.Name) != null)
        throw new Exception($"Service function with name [{serviceFunction.Name}] already exists.");

      // Builds a new dictionary keyed by Id from the old values plus the new one; the input
      // dictionary is not changed.
      return data.Values.Append(serviceFunction).ToDictionary(e => e.Id, e => e);
    }

    internal static IReadOnlyDictionary<string, IServiceFunctionData> ReplaceServiceFunction(this IReadOnlyDictionary<string, IServiceFunctionData> data, IServiceFunctionData oldServiceFunction, IServiceFunctionData newServiceFunction)
    {
      oldServiceFunction.Validate(nameof(oldServiceFunction));
      newServiceFunction.Validate(nameof(newServiceFunction));

      // Only the old entry's Id is matched, and the entry removed below is the stored one that was
      // found, not the argument.
      if (!data.TryFindServiceFunctionById(oldServiceFunction.Id, out IServiceFunctionData foundServiceFunction))
        throw new Exception($"Service function with id [{oldServiceFunction.Id}] does not exist.");

      // Unlike Add, this does not check names; ToDictionary throws if the new Id equals another
      // remaining entry's, e.g. replacing "a" with an entry whose Id is "b" while "b" exists.
      return data.Values.Except(Enumerable.Repeat(foundServiceFunction, 1)).Append(newServiceFunction).ToDictionary(e => e.Id, e => e);
    }

    internal static IReadOnlyDictionary<string, IServiceFunctionData> UpdateServiceFunction(this IReadOnlyDictionary<string, IServiceFunctionData> data, IServiceFunctionData serviceFunction, string id, string name, IEnumerable<IServiceFunctionParameterData> parameters, ITypeReference result)
    {
      serviceFunction.Validate(nameof(serviceFunction));
      id.Validate(nameof(id));
      name.Validate(nameof(name));
      if (data.FindServiceFunctionById(serviceFunction.Id) == null)
        throw new Exception($"Service function with id [{serviceFunction.Id}] does not exist.");

      // The new id may differ from the old one, so the entry can end up under a different key.
      return data.ReplaceServiceFunction(serviceFunction, new ServiceFunctionData(id, name, parameters, result));
    }

  }
}
