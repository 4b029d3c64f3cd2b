/*
 * A flat view model with no nodes; each read of Children returns a new empty collection, so
 * anything added to it is lost.
 */
using System.Collections.ObjectModel;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel
{
	internal class EmptyControlViewModel : IControlViewModel
	{
		public bool IsHierarchy => false;

		public ObservableCollection<NodeViewModel> Children => new ObservableCollection<NodeViewModel>();
	}
}
