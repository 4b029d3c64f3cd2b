/*
 * Designer context for a service; it adds nothing to the base beyond fixing the component to a
 * service.
 */
using IServiceDesignerContext = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IServiceDesignerContext;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    public class ServiceDesignerContext : DesignerContext, IServiceDesignerContext
    {
        public ServiceDesignerContext(Service service)
            : base(service)
        {
        }
    }
}
