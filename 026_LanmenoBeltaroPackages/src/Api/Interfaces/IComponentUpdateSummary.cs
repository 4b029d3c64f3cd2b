/*
 * Groups update results: incompatible packages, available updates, and missing updates given only
 * as strings.
 */
namespace Lanmeno.Beltaro.Packages.API.Interfaces
{
    public interface IComponentUpdateSummary
    {
        IComponentUpdateInfo[] IncompatiblePackages { get; }
        IComponentUpdateInfo[] AvailableUpdates { get; }
        string[] MissingUpdates { get; }
    }
}
