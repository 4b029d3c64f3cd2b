using System;
using System.Diagnostics.CodeAnalysis;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime;

/// <summary>
/// A status object for a Process instance indicating whether the Process
/// succeeded or failed.
/// </summary>
public sealed class ProcessOutcome
{
    /// <summary>
    /// Exactly one state holds: failureInfo null means success; a failure has a null result.
    /// </summary>
    private readonly object successResult;
    private readonly FailureInfo failureInfo;

    /// <summary>
    /// Private so instances come only from Success or Failure, which keeps the two fields
    /// consistent.
    /// </summary>
    private ProcessOutcome(object successResult, FailureInfo failureInfo)
    {
        this.successResult = successResult;
        this.failureInfo = failureInfo;
    }

    /// <summary>
    /// Determines if the Process this outcome relates to succeeded or failed.
    /// </summary>
    /// <param name="successResult">The output of the successful assembly execution.</param>
    /// <param name="failureInfo">Details of the failure (if the execution failed).</param>
    public bool DidSucceed(out object successResult, [NotNullWhen(false)] out FailureInfo failureInfo)
    {
        successResult = this.successResult;
        failureInfo = this.failureInfo;
        // Success is decided only by failureInfo, so a success with a null result is still a
        // success.
        return this.failureInfo == null;
    }

    /// <summary>
    /// Returns an <see cref="ProcessOutcome"/> that represents success.
    /// </summary>
    /// <param name="result">The output of the successful Process.</param>
    public static ProcessOutcome Success(object result = null) => new(result, null);

    /// <summary>
    /// Returns a <see cref="ProcessOutcome"/> that represents failure.
    /// </summary>
    /// <param name="failedFunctionName">The name of the function in which the failure occurred.</param>
    /// <param name="error">The exception thrown by the failure.</param>
    public static ProcessOutcome Failure(string failedFunctionName, Exception error) =>
        new(null, new FailureInfo(failedFunctionName, error));
}
