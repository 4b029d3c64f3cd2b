/*
 * Adds an Id and Title to version data, to identify which component an update concerns.
 */
namespace Lanmeno.Beltaro.Packages.API.Interfaces
{
    public interface IComponentUpdateInfo : IVersionUpdateInfo
    {
        string Id { get; }
        string Title { get; }
    }
}
