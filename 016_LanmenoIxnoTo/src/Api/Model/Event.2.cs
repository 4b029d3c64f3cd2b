/*
 * Process item for a ServiceEvent whose get-only Can properties have no initializer, so each reads
 * as false.
 */
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.Model
{
	public class Event : ProcessBase
	{
        internal Event(ServiceEvent domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.EventSmall)
        {}

        protected override bool CanRemove { get; }
        protected override bool CanCut { get; }
        protected override bool CanCopy { get; }
    }
}
