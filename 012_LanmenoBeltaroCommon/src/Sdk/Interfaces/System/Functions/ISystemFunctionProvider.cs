using System.Windows.Controls;

namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions
{
    /// <summary>
    /// Represents a system function provider.
    /// </summary>
    public interface ISystemFunctionProvider
    {
        /// <summary>
        /// Gets a value indicating whether the system function should be visible in the Flow Editor toolbox.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Gets the icon for this function.
        /// </summary>
        ControlTemplate ImageTemplate { get; }
    }
}
