/*
 * Base for contexts handed to plugins: wraps a component that must not be null and exposes the
 * data in scope for it. Only functions and services supply scoped data; any other component yields
 * null.
 */
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    public abstract class Context
    {
        protected Context(Component component)
        {
            Component = component ?? throw new ArgumentNullException(nameof(component));
        }

        protected Component Component { get; }

        public ScopedData GetScopedData()
        {
            return Component switch
            {
                Function function => function.GetDataInScope(),
                Service service => service.GetDataInScope(),
                _ => null,
            };
        }
    }
}
