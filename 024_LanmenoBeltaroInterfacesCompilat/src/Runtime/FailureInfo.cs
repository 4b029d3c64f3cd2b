namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// Where a process failed: the function in which the failure occurred and the exception it threw.
/// </summary>
public sealed record FailureInfo(string FunctionName, Exception Error);
