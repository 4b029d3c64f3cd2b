/*
 * Contract for a view model that exposes NodeViewModel children and whether they form a hierarchy.
 */
using System.Collections.ObjectModel;
using Lanmeno.IxnoTo.Api.Controls.Common.Models.ExpressionItems;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel
{
	internal interface IControlViewModel
	{
		bool IsHierarchy { get; }

		ObservableCollection<NodeViewModel> Children { get; }
	}
}
