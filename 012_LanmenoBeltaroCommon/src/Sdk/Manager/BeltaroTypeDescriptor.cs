using System.Windows.Controls;

using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// Describes a Beltaro type.
    /// </summary>
    public class BeltaroTypeDescriptor : ItemDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BeltaroTypeDescriptor" /> class.
        /// </summary>
        /// <param name="provider">The type provider for the type.</param>
        internal BeltaroTypeDescriptor(FunctionProvider provider, ControlTemplate imageTemplate, ITypeReference typeReference)
            : base(provider)
        {
            // The template is kept as given; the base class is set up before this body runs, so
            // Name is already available for the help link below.
            this.imageTemplate = imageTemplate;
            TypeReference = typeReference;
            // The help link is built once here from the type name, so a later rename of the item
            // does not change it.
            HelpURL = string.Format(WebResources.TypeHelpURLFormat, Name);
        }

        /// <summary>
        /// Gets the reference to this type.
        /// </summary>
        public ITypeReference TypeReference { get; private set; }
    }
}
