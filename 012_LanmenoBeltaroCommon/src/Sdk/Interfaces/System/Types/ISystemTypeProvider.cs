/*
 * Exposes a system type's visibility flag and its icon resource path.
 */
namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Types
{
    public interface ISystemTypeProvider
    {
        bool IsVisible { get; }
        string IconResourcePath { get; }
    }
}
