using System.ComponentModel;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.Wpf.PropertyGrid.Metadata;

namespace Lanmeno.IxnoTo.API.Model
{
    /// <summary>
    /// Represents a custom type owned by the process being edited.
    /// </summary>
    public class ProcessBaseCustomType : CustomType
    {
        /// <summary>
        /// Internal, so only this assembly creates instances; the domain item and controller pass
        /// unchanged to the CustomType base.
        /// </summary>
        internal ProcessBaseCustomType(Domain.CustomType domainItem, UIController controller) : base(domainItem, controller) { }

        /// <summary>
        /// The name of this custom type.
        /// </summary>
        [NoCategory]
        [PropertyOrder(0)]
        [ReadOnly(true)]
        [Browsable(true)]
        public override string Name { get { return base.Name; } }
    }
}
