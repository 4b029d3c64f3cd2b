using System.Windows;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Helpers
{
	/// <summary>
	/// Helper methods related to resizing the grid containing the list of parameters and the action buttons.
	/// </summary>
	internal static class GridSizeHelpers
	{
		/// <summary>
		/// These row sizes are static fields, not constants, so a change to one affects every grid
		/// sized by this helper.
		/// </summary>
		public static double ListViewRowMinHeight = 40;
		public static double SplitterRowHeight = 5;
		public static double ResultsRowMinHeight = 80;

		private static readonly double headerHeight = 35;

		/// <summary>
		/// Resize the grid containing the params and action buttons to fit the content of the list view
		/// </summary>
		public static void ResizeGridToListViewContent(Grid containerGrid)
		{
			var row0 = containerGrid.RowDefinitions[0];
			var row2 = containerGrid.RowDefinitions[2];

			var parametersListView = containerGrid.FindChild<ListView>();

			if (!parametersListView.HasItems)
			{
				// Both rows get star heights holding pixel amounts, so only their ratio matters
				// and they still scale when the grid is resized.
				row0.Height = new GridLength(ListViewRowMinHeight, GridUnitType.Star);
				row2.Height = new GridLength(System.Math.Max(0, containerGrid.ActualHeight - ListViewRowMinHeight - SplitterRowHeight), GridUnitType.Star);
				ChangeScrollbarVisibility(containerGrid, ScrollBarVisibility.Hidden);
			}
			else
			{
				var scrollViewer = parametersListView.FindChild<ScrollViewer>();
				// ExtentHeight counts items only when the ScrollViewer scrolls by item, so other
				// cases leave the rows unchanged.
				if (scrollViewer.CanContentScroll)
				{
					var listViewItem = scrollViewer.FindChild<ListViewItem>();
					var itemHeight = listViewItem.ActualHeight + listViewItem.Margin.Top + listViewItem.Margin.Bottom;
					// With item scrolling ExtentHeight is the item count, e.g. 3 items of 30 give
					// 35 + 3 * 30 = 125.
					var visibleParamsHeight = headerHeight + itemHeight * scrollViewer.ExtentHeight;
					var availableHeight = System.Math.Max(0, containerGrid.ActualHeight - SplitterRowHeight - ResultsRowMinHeight);
					// Caps the list so the results row keeps at least ResultsRowMinHeight; with a
					// 300 high grid the cap is 300 - 5 - 80 = 215.
					var preferredRowHeight = System.Math.Min(visibleParamsHeight, availableHeight);

					row0.Height = new GridLength(preferredRowHeight, GridUnitType.Star);
					row2.Height = new GridLength(System.Math.Max(0, containerGrid.ActualHeight - preferredRowHeight - SplitterRowHeight), GridUnitType.Star);
					// The scroll bar is only shown when the list is clipped by the cap.
					ChangeScrollbarVisibility(containerGrid, visibleParamsHeight < availableHeight ? ScrollBarVisibility.Hidden : ScrollBarVisibility.Auto);
				}
			}
		}

		/// <summary>
		/// Changes the scroll bar visibility within the list view.
		/// </summary>
		private static void ChangeScrollbarVisibility(Grid containerGrid, ScrollBarVisibility visibility)
		{
			var listView = containerGrid.FindChild<ListView>();
			var scrollViewer = listView.FindChild<ScrollViewer>();
			scrollViewer.VerticalScrollBarVisibility = visibility;
		}
	}
}
