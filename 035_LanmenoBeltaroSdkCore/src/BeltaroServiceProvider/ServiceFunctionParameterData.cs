/*
 * Holds one service function parameter's id, name and type reference as a positional record.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider;

record ServiceFunctionParameterData(string Id, string Name, ITypeReference TypeReference) : IServiceFunctionParameterData;
