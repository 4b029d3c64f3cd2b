/*
 * A leaf node built from a solution custom type, a plugin type descriptor or explicit strings;
 * each form fixes a full name, a display name and a tag.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel
{
	internal class SimpleNodeViewModel : NodeViewModel
	{
		/// <summary>
		/// The full name is the qualified path joined with ".", the display name is the bare type
		/// name, and the tag is the CustomType itself.
		/// </summary>
		public SimpleNodeViewModel(CustomType type) : this(type.QualifiedPath.GetDisplayQualifiedPath("."), type.Name, type)
		{
		}

		/// <summary>
		/// The full name always includes the plugin title and the display name never does; the tag
		/// is the descriptor's TypeReference.
		/// </summary>
		public SimpleNodeViewModel(TypeItemDescriptor type) :
			this(type.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Always, true)),
				type.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Never, true)), type.TypeReference)
		{
		}

		public SimpleNodeViewModel(string fullName, string displayName, object tag) : base(fullName, displayName, tag)
		{
		}
	}
}
