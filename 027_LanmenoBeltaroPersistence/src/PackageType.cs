/*
 * Distinguishes solution dependency packages from plugin packages.
 */
namespace Lanmeno.Beltaro.Persistence
{
    public enum PackageType
    {
        SolutionDependency,
        Plugin,
    }
}
