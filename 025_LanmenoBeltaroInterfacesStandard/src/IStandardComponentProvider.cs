/*
 * Exposes whether a component is visible and the resource path of its icon.
 */
namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    public interface IStandardComponentProvider
    {
        bool IsVisible { get; }
        string IconResourcePath { get; }
    }
}
