/*
 * Outcomes of checking whether a solution needs an update.
 */
namespace Lanmeno.Beltaro.Persistence
{
    public enum SolutionUpdateScenario
    {
        UpToDate,
        UpdateRequired,
        UnsupportedVersion,
    }
}
