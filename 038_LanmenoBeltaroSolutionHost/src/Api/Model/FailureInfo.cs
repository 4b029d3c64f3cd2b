/*
 * Names a failed function with its error message and detail; compares by value.
 */
namespace Lanmeno.Beltaro.SolutionHost.Api.Model
{
    public sealed record FailureInfo
    (
        string FunctionName,
        string ErrorMessage,
        string ErrorDetail
    );
}
