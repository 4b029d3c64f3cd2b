/*
 * Wraps a domain service function as a UI item with its own icon and turns off remove, cut and
 * copy for it.
 */
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

public class ServiceFunction : UIItem<Domain.ServiceFunction>
{
    internal ServiceFunction(Domain.ServiceFunction domainItem, UIController controller)
        : base(domainItem, controller, AppIcon.ServiceFunction)
    {
    }

    protected override bool CanRemove => false;

    protected override bool CanCut => false;

    protected override bool CanCopy => false;
}
