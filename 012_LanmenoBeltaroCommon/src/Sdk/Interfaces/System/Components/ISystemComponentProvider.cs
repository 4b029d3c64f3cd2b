/*
 * Lets a component state whether it is visible and its icon resource path.
 */
namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Components
{
    public interface ISystemComponentProvider
    {
        bool IsVisible { get; }
        string IconResourcePath { get; }
    }
}
