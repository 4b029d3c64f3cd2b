/*
 * Carries a domain item through clipboard-style transfer, with a flag telling a cut from a copy,
 * and adds that flag to the payload the base class serializes. IsValidTargetItem accepts any
 * target for a copy, but for a cut it rejects a target whose visited parents include the carried
 * item's Id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.DragDrop
{
    [Serializable]
    public class CutCopyPasteWrapper : DragDropWrapper
    {
        public CutCopyPasteWrapper(DomainItem item, bool cut, IEnumerable<PluginDescriptor> pluginDescriptors)
            : base(item, pluginDescriptors)
        {
            Cut = cut;
        }

        protected CutCopyPasteWrapper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Cut = info.GetBoolean("Cut");
        }

        public bool Cut { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key "Cut" must match the one read back in the protected constructor.
            info.AddValue("Cut", Cut);
        }

        internal bool IsValidTargetItem(DomainItem targetDomainItem)
        {
            // A copy leaves the source in place, so any target is accepted.
            if (!Cut)
                return true;

            var targetBelongTo = false;
            // Raises the flag when any visited parent shares the carried Id, so a cut item is
            // refused a target inside its own parent chain.
            targetDomainItem.VisitParents(parent =>
            {
                if (parent.Id.Equals(Id))
                    targetBelongTo = true;
            });

            return !targetBelongTo;
        }
    }
}
