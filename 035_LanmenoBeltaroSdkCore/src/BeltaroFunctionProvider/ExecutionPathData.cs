using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;

/// <summary>
/// Order is the path's position among its function's paths; designers restore paths sorted by it.
/// </summary>
record ExecutionPathData(string Id, string Name, ITypeReference Result, int Order, IterationHint IterationHint, bool ConstitutesControlFlow) : IExecutionPathData;
