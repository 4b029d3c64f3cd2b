using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

/// <summary>
/// Name is the key under which EventData looks this parameter up.
/// </summary>
record EventParameterData(string Name, ITypeReference TypeReference) : IEventParameterData;
