namespace Lanmeno.Beltaro.Server.Api.Model
{
    /// <summary>
    /// The outcome of a process run through the server: whether it succeeded, its result, and
    /// where and why it failed otherwise.
    /// </summary>
    public sealed record ProcessOutcome
    (
        bool DidSucceed,
        string Result,
        FailureInfo FailureInfo
    );

    public sealed record FailureInfo
    (
        string FunctionName,
        string ErrorMessage,
        string ErrorDetail
    );
}
