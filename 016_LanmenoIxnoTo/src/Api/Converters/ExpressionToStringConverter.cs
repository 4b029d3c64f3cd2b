/*
 * Multi-binding converter that shows a bound value as text and, on edit, turns text that looks
 * like an expression back into an expression tied to the scoped data captured during Convert.
 */
using System.Globalization;
using System.Windows.Data;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.IxnoTo.Api.Converters;

/// <summary>
/// Converts a value into <see cref="Expression" /> and back.
/// </summary>
public class ExpressionToStringConverter : IMultiValueConverter
{
    /// <summary>
    /// Set only by Convert and read by ConvertBack, so Convert must run on this instance before any
    /// ConvertBack.
    /// </summary>
    private ScopedData scopedData;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        this.scopedData = values[0] as ScopedData; // Get the scoped data

        return (values[1] ?? String.Empty).ToString();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        var result = value;

        if (value is string textValue)
        {
            // The expression check runs before the JSON check; text that matches neither is
            // returned unchanged as a plain string.
            if (textValue.IsExpression())
                result = CSharpExpression.Create(textValue, this.scopedData);
            else if (textValue.IsJsonWithExpression())
                result = new JsonExpression(textValue, this.scopedData);
        }

        return new object[] { this.scopedData, result };
    }
}
