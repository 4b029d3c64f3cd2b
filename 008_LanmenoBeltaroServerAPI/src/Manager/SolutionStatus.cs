/*
 * Enumerates the states a solution can be in; the zero default is NotStarted.
 */
namespace Lanmeno.Beltaro.Server.API.Manager
{
    public enum SolutionStatus
    {
        NotStarted = 0,
        Starting,
        Started,
        StartError,
        Broken,
    }
}
