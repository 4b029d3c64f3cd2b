/*
 * Wraps a failed fixture or test function into a serializable record: the function name is cut
 * after the first dot and the message comes from the error's RecursiveMessage extension. The
 * call-stack process IDs are kept for in-process use but left out of JSON output.
 */
using Lanmeno.Beltaro.TestRunner.Api.ErrorHandling;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain.Results;

public class Failure
{
    public Failure(string qualifiedPath, FailureInfo failureInfo, FailureType type, IReadOnlyList<string> callStackProcessIds)
    {
        this.QualifiedPath = qualifiedPath;
        this.FailedFunctionName = GetFailedFunctionName(failureInfo);
        this.Message = GetFailureMessage(failureInfo);
        this.Type = type;
        this.CallStackProcessIds = callStackProcessIds;
    }

    public string QualifiedPath { get; }

    public string FailedFunctionName { get; }

    public string Message { get; }

    public FailureType Type { get; }

    [JsonIgnore()]
    public IReadOnlyList<string> CallStackProcessIds { get; }

    /// <summary>
    /// Drops everything up to and including the first dot, so "Fixture.Test" (dot at index 7) gives
    /// "Test" and "A.B.C" gives "B.C". With no dot, IndexOf returns -1, the start becomes 0 and the
    /// whole name is returned.
    /// </summary>
    private static string GetFailedFunctionName(FailureInfo failureInfo)
    {
        var name = failureInfo.FunctionName;
        var firstDotPos = failureInfo.FunctionName.IndexOf('.') + 1;
        return name.Substring(firstDotPos, name.Length - firstDotPos);
    }

    private static string GetFailureMessage(FailureInfo failureInfo)
    {
        return failureInfo.Error.RecursiveMessage();
    }
}
