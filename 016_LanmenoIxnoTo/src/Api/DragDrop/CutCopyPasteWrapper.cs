using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.DragDrop
{
    /// <summary>
    /// Wrapper class to be used for cut, copy and paste operations.
    /// </summary>
    [Serializable]
    public class CutCopyPasteWrapper : DragDropWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CutCopyPasteWrapper"/> class with an item to be cut or copied.
        /// </summary>
        public CutCopyPasteWrapper(DomainItem item, bool cut, IEnumerable<PluginDescriptor> pluginDescriptors)
            : base(item, pluginDescriptors)
        {
            Cut = cut;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CutCopyPasteWrapper"/> class from serialized data.
        /// </summary>
        protected CutCopyPasteWrapper(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Key must match the one written in GetObjectData, or deserialization fails to find
            // the cut flag.
            Cut = info.GetBoolean("Cut");
        }

        /// <summary>
        /// Gets an indicator if the item was cut or copied.
        /// </summary>
        public bool Cut { get; }

        /// <summary>
        /// Implementation of ISerializable GetObjectData method, to allow us to serialize and deserialize an item.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data goes in first; the base deserialization constructor reads its own keys
            // from the same SerializationInfo.
            base.GetObjectData(info, context);
            info.AddValue("Cut", Cut);
        }

        /// <summary>
        /// Indicates whether the cut/copied item can be pasted to a target (e.g. if the operation is a cut operation, the target cannot be a child of the item).
        /// </summary>
        internal bool IsValidTargetItem(DomainItem targetDomainItem)
        {
            // A copy leaves the source in place, so any target is accepted; only a cut restricts
            // the target.
            if (!Cut)
                return true;

            // Set when the target's parent chain contains this item's Id. Pasting a cut item there
            // would move it inside its own subtree.
            var targetBelongTo = false;
            targetDomainItem.VisitParents(parent => 
            { 
                if (parent.Id.Equals(this.Id))
                    targetBelongTo = true;
            });

            return !targetBelongTo;
        }                   
    }
}
