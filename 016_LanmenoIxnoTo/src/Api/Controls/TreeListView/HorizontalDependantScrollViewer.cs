/*
 * Keeps this scroll viewer's horizontal offset in step with another ScrollViewer and copies that
 * viewer's vertical scrollbar visibility. A static dictionary maps each loaded instance with a
 * non-null ScrollViewerToMonitor to the viewer it follows. Entries are added on Loaded, or when
 * the property changes while loaded. They are removed on Unloaded or when the property changes.
 * One shared static handler receives ScrollChanged from every monitored viewer and updates each
 * instance mapped to that sender.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Api.Controls.TreeListView
{
	public class HorizontalDependantScrollViewer : ScrollViewer
	{
		/// <summary>
		/// Holds strong references to both the instance and its monitored viewer until Unloaded or
		/// a property change removes the entry.
		/// </summary>
		private static readonly Dictionary<HorizontalDependantScrollViewer, ScrollViewer> scrollViewers = new Dictionary<HorizontalDependantScrollViewer, ScrollViewer>();

		public static readonly DependencyProperty ScrollViewerProperty =
			DependencyProperty.Register("ScrollViewerToMonitor", typeof(ScrollViewer), typeof(HorizontalDependantScrollViewer), new UIPropertyMetadata(null, ScrollViewerToMonitorChanged));

		public ScrollViewer ScrollViewerToMonitor
		{
			get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
			set { SetValue(ScrollViewerProperty, value); }
		}

		public HorizontalDependantScrollViewer()
		{
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var monitored = ScrollViewerToMonitor;
			// The ContainsKey guard stops a second subscription when Loaded fires again, for
			// example after the element is re-parented.
			if (monitored != null && !scrollViewers.ContainsKey(this))
			{
				monitored.ScrollChanged += scrollViewer_ScrollChanged;
				scrollViewers.Add(this, monitored);
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ScrollViewer monitored;
			if (scrollViewers.TryGetValue(this, out monitored))
			{
				monitored.ScrollChanged -= scrollViewer_ScrollChanged;
				scrollViewers.Remove(this);
			}
		}

		private static void ScrollViewerToMonitorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as HorizontalDependantScrollViewer;
			// Remove returns false for an untracked instance, so the old handler is detached only
			// if it was really attached.
			bool wasTracked = scrollViewers.Remove(item);
			var oldScrollViewer = e.OldValue as ScrollViewer;
			var newScrollViewer = e.NewValue as ScrollViewer;
			if (oldScrollViewer != null && wasTracked)
			{
				oldScrollViewer.ScrollChanged -= scrollViewer_ScrollChanged;
			}
			// An unloaded instance is not registered here; OnLoaded registers it later.
			if (newScrollViewer != null && item.IsLoaded)
			{
				newScrollViewer.ScrollChanged += scrollViewer_ScrollChanged;
				scrollViewers.Add(item, newScrollViewer);
			}
		}

		private static void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			var scrollViewer = sender as ScrollViewer;
			foreach (var pair in scrollViewers)
			{
				if (pair.Value.Equals(scrollViewer))
				{
					pair.Key.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset);
					// Hidden rather than Disabled still reserves no bar width, but keeps this
					// viewer's scrolling enabled.
					if (pair.Value.ComputedVerticalScrollBarVisibility == Visibility.Visible)
					{
						pair.Key.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
					}
					else
					{
						pair.Key.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
					}
				}
			}
		}
	}
}
