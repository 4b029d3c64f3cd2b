/*
 * Holds push bindings for a single target object; when built with a target, each binding added
 * afterwards is connected to that target by calling its SetupTargetBinding.
 */
using System;
using System.Windows;

namespace Lanmeno.IxnoTo.UI.Controls.PushBinding
{
	public class PushBindingCollection : FreezableCollection<PushBinding>
	{
		/// <summary>
		/// This constructor attaches no collection handler, so bindings added to this instance are
		/// not set up against any target.
		/// </summary>
		public PushBindingCollection()
		{
		}
		
		public PushBindingCollection(DependencyObject targetObject)		
		{
			this.TargetObject = targetObject;
			((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += CollectionChanged;
		}

		void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Only Add actions are handled; each newly added binding gets the current
			// TargetObject.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
				foreach (PushBinding b in e.NewItems) b.SetupTargetBinding(TargetObject);
		}

		public DependencyObject TargetObject { get; private set; }
	}
}
