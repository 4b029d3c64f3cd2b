using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;

namespace Lanmeno.IxnoTo.UI.Controls.SolutionControl.Converters
{
    /// <summary>
    /// Provides an <see cref="IMultiValueConverter"/> for <see cref="BindingOperations.SetBinding(System.Windows.DependencyObject, DependencyProperty, BindingBase)"/> that builds a collection
    /// suitable for use as a an <see cref="ItemsSource"/> in a <see cref="TreeView"/> view layout with <see cref="TreeView.ItemsSource"/>/<see cref="TreeViewItem.ItemsSource"/> items.
    /// </summary>
    public class SortableCompositeCollectionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Builds a new collection on every call. If the parameter is not an
        /// IComparer&lt;UIItem&gt;, the comparer is null. Values that are not enumerable are
        /// skipped.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            var comparer = parameter as IComparer<UIItem>;
            var compositeCollection = new TreeViewCompositeCollection<UIItem>(comparer);

            foreach (var enumerable in values.OfType<IEnumerable>())
                compositeCollection.AddRange(enumerable);

            return compositeCollection;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
