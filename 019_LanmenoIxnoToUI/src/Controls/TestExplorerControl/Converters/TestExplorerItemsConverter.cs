/*
 * Merges every enumerable among the bound values into one TreeViewCompositeCollection of view
 * models, ordered by the comparer given as the converter parameter, for use in one-way
 * multi-bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lanmeno.IxnoTo.Api;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.ViewModel;

namespace Lanmeno.IxnoTo.UI.Controls.TestExplorerControl.Converters
{
    internal class TestExplorerItemsConverter :
        IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Create a composite tree view collection for the test structure
            var testViewModels = new TreeViewCompositeCollection<BaseViewModel>(parameter as IComparer<BaseViewModel>);
            // OfType drops nulls and any value that is not IEnumerable, so if no value is
            // enumerable the result is an empty collection.
            foreach (var valueCollection in values.OfType<IEnumerable>())
            {
                testViewModels.AddRange(valueCollection);
            }
            return testViewModels;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported; a binding that writes back through
            // this converter gets an exception.
            throw new NotImplementedException();
        }
    }
}
