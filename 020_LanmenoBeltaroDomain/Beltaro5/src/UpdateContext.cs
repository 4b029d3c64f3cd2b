using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The context a provider updates a component's data to its latest version in.
    /// </summary>
    public class UpdateContext : IUpdateContext
    {
        public UpdateContext(Component component)
        {
            Component = component;
        }

        public Component Component { get; }
    }
}
