namespace Lanmeno.Beltaro.Runtime.SDK
{
    using Lanmeno.Beltaro.Plugin.Common;

    // Represents the context of a plugin function being executed.
    public class PluginFunctionContext : PluginContext, IFunctionContext
    {
        /// <summary>
        /// Adds nothing beyond the base logging context.
        /// </summary>
        public PluginFunctionContext(string componentId) : base(componentId)
        {
        }
    }
}
