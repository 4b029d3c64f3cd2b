/*
 * Shows a service event as a process item with the event icon.
 */
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model
{
    public class Event : ProcessBase
    {
        internal Event(ServiceEvent domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.Event)
        {
        }

        /// <summary>
        /// These read-only auto-properties are not set in the constructor, so each holds false.
        /// </summary>
        protected override bool CanRemove { get; }
        protected override bool CanCut { get; }
        protected override bool CanCopy { get; }
    }
}
