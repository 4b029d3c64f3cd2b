/*
 * Base for type-selector nodes, with fixed names and a tag object plus selection and expansion
 * flags that raise PropertyChanged only when the value really changes. Expanding a node also
 * expands its ancestors.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel
{
	internal abstract class NodeViewModel : INotifyPropertyChanged
	{
		bool isSelected;
		bool isExpanded;

		public NodeViewModel(string fullName, string displayName, object tag)
		{
			FullName = fullName;
			DisplayName = displayName;
			Tag = tag;
		}

		public string FullName { get; }

		public string DisplayName { get; }

		public object Tag { get; }

		public NodeViewModel Parent { get; internal set; }

		public virtual bool IsExpanded
		{
			get { return isExpanded; }
			set
			{
				if (value != isExpanded)
				{
					isExpanded = value;
					OnPropertyChanged("IsExpanded");
				}

				// Runs even when the value did not change, so setting true again walks up the
				// chain once more; the recursion stops at a node whose Parent is null.
				if (isExpanded && Parent != null)
				{
					Parent.IsExpanded = true;
				}
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (value != isSelected)
				{
					isSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

	}
}
