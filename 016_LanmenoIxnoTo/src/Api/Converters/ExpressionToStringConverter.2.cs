using System;
using System.Globalization;
using System.Windows.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.IxnoTo.API.Converters
{
    /// <summary>
    /// Determines the String value of an expression.
    /// </summary>
    public class ExpressionToStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Captured in Convert and reused in ConvertBack, so one instance serves one binding.
        /// </summary>
        private ScopedData scopedData;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            scopedData = values[0] as ScopedData;
            // A null value shows as an empty string.
            return (values[1] ?? string.Empty).ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object newValue = value;

            // If what has been entered into the property grid string value is an expression, wrap
            // it up so that BELTARO understands it as such.
            if (value is string valueString)
            {
                // Checks run in order: a plain expression first, then JSON, then XML with embedded
                // expressions; other strings pass through unchanged.
                if (valueString.IsExpression())
                {
                    newValue = CSharpExpression.Create(valueString, scopedData);
                }
                else if (valueString.IsJsonWithExpression())
                {
                    newValue = new JSONExpression(valueString, scopedData);
                }
                else if (valueString.IsXmlWithExpression())
                {
                    newValue = new XMLExpression(valueString, scopedData);
                }
            }
            return new object[] { scopedData, newValue };
        }
    }
}
