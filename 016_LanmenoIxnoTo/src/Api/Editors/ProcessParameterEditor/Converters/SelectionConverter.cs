using System;
using System.Globalization;
using System.Windows.Data;
using Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor.Models;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor.Converters
{
    /// <summary>
    /// A converter for controlling type reference selection.
    /// </summary>
    internal class SelectionConverter : IValueConverter
    {
        /// <summary>
        /// Convert a <see cref="PropertyViewModel.SelectionType"/> to a <see cref="bool"/>.
        /// </summary>
        /// <param name="value">The <see cref="PropertyViewModel.SelectionType"/> that the user has selected.</param>
        /// <param name="targetType">The type to convert to, should be <see cref="bool"/>.</param>
        /// <param name="parameter">Should equal the selection type enum.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Radio-button check state is true when the bound selection matches the parameter. The
            // comparison is by string, so the parameter may be an enum value or its name.
            return value.ToString() == parameter.ToString();
        }

        /// <summary>
        /// Convert a <see cref="bool"/> to a <see cref="PropertyViewModel.SelectionType"/>.
        /// </summary>
        /// <param name="value">The <see cref="bool"/> to convert back.</param>
        /// <param name="targetType">The type to convert to, should be <see cref="PropertyViewModel.SelectionType"/>.</param>
        /// <param name="parameter">A <see cref="PropertyViewModel.SelectionType"/> enum as a string.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking always yields Specific. Checking parses the parameter, which must exactly
            // match a SelectionType member name or Enum.Parse throws.
            return (bool)value ? Enum.Parse(typeof(PropertyViewModel.SelectionType), parameter.ToString()) : PropertyViewModel.SelectionType.Specific;
        }
    }
}
