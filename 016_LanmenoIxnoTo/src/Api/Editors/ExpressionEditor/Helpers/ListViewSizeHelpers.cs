/*
 * Sizes the two GridView columns of a parameter list view. The name column is set to the measured
 * width of the longest name plus a tolerance, kept between a minimum and a share of the items
 * presenter's width. The value column gets the remaining width, less the item padding and an
 * offset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Models;
using Lanmeno.IxnoTo.Api.Helpers;

namespace Lanmeno.IxnoTo.Api.Editors.ExpressionEditor.Helpers
{
	/// <summary>
	/// Helper methods related to resizing list views that show parameters.
	/// </summary>
	internal static class ListViewSizeHelpers
	{
		public const double NameColumnMinWidth = 50;

		/// <summary>
		/// Upper limit for the name column, as a percentage of the items presenter width.
		/// </summary>
		private const int maxNameColumnWidthPercentage = 80;
		private const int textMeasureTolerance = 15;
		private const int valueOffset = 10;
		private const int gridMargin = 10;

		/// <summary>
		/// Resizes the columns in a list view based on the text in the name column and the available space.
		/// </summary>
		/// <param name="parameterListView">The list view to resize.</param>
		public static void ResizeColumns(ListView parameterListView)
		{
			var view = parameterListView.View as GridView;
			// With no items there is no ListViewItem to measure, so the value column fills the
			// list view's own width.
			if (!parameterListView.HasItems)
			{
				view.Columns[0].Width = NameColumnMinWidth;
				view.Columns[1].Width = parameterListView.ActualWidth - view.Columns[0].Width - valueOffset;
			}
			else
			{
				// The longest name is chosen by character count, not by rendered width.
				var longestName = parameterListView.Items.Cast<ExpressionValueInputModel>().Select(ev => ev.Name).OrderByDescending(s => s.Length).First();
				var typeface = new Typeface(parameterListView.FontFamily, parameterListView.FontStyle, parameterListView.FontWeight, parameterListView.FontStretch);
				var formattedText = new FormattedText(longestName, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, parameterListView.FontSize, parameterListView.Foreground, VisualTreeHelper.GetDpi(parameterListView).DpiScaleX);
				var nameColumnContentLength = formattedText.Width + textMeasureTolerance;

				var firstChild = parameterListView.FindChild<ListViewItem>();
				var itemsPresenter = firstChild.FindParent<ItemsPresenter>();
				// For example, a presenter 500 wide caps the name column at 400.
				var nameColumnMaxWidthPercent = itemsPresenter.ActualWidth * maxNameColumnWidthPercentage / 100;

				var nameColumnWidth = Math.Min(nameColumnContentLength, nameColumnMaxWidthPercent);
				// The minimum is applied after the cap, so it wins when the cap is smaller. With a
				// cap of 40, the width becomes 50.
				nameColumnWidth = Math.Max(NameColumnMinWidth, nameColumnWidth);

				view.Columns[0].Width = nameColumnWidth;
				view.Columns[1].Width = itemsPresenter.ActualWidth - view.Columns[0].Width - firstChild.Padding.Left - firstChild.Padding.Right - valueOffset;
			}
		}
	}
}
