/*
 * Finds the assembly-qualified name of the loaded plugin type that implements a Beltaro5 service.
 * The service's type name is first mapped through `ConversionMaps`, and the first plugin service
 * with that full name is used.
 */
using System.Collections.Frozen;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Beltaro5.Data;
using D = Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

static class ServiceExtensions
{
    public static string GetServiceType(this Service service, PluginManager pluginManager)
    {
        var serviceDescriptorFull = pluginManager.Services.FirstOrDefault(i => i.Type.FullName == ConversionMaps.GetComponentTypeFullName(service.TypeFullName))?.Type?.AssemblyQualifiedName;
        // An unmapped or unloaded service type is an error, not a null result.
        if (serviceDescriptorFull == null) throw new Exception($"Cannot locate an item descriptor for service type \"{service.TypeFullName}\".");
        return serviceDescriptorFull;
    }
}
