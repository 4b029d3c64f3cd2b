using System.Globalization;
using System.Windows.Data;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Converters;

/// <summary>
/// Converts a <see cref="DateTimeOffset" /> from designer properties to a user friendly string representation and back to a <see cref="DateTimeOffset" /> when the value is changed by the user.
/// </summary>
public class DateTimeOffsetUserCultureConverter
    : IMultiValueConverter
{
    /// <summary>
    /// ConvertBack returns whatever the last Convert call stored here. That holds only if Convert
    /// ran first on the same instance.
    /// </summary>
    private IDesignerProperty property;
    /// <summary>
    /// The Windows user default locale is used instead of the culture passed in by the binding, so
    /// dates follow the OS user settings.
    /// </summary>
    private static readonly CultureInfo userCulture = UserCultureHelpers.UserCulture;

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        this.property = (IDesignerProperty)values[0];
        string backupDisplayValue = (string)values[1];

        // Any value that is not a DateTimeOffset, including null, shows the fallback string from
        // values[1].
        if(this.property.Value is not DateTimeOffset value)
            return backupDisplayValue;
        else
            return value.ToString(userCulture);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        string strValue = value as string;

        try
        {
            // The text is parsed in the user culture and written back with the current culture's
            // ToString. If parsing fails, including on null, the typed text passes through
            // unchanged.
            strValue = System.DateTimeOffset.Parse(strValue, userCulture).ToString();
        }
        catch { }

        return new object[] { this.property, strValue };
    }
}
