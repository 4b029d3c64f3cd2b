using Lanmeno.IxnoTo.Api.Extensions;

namespace Lanmeno.IxnoTo.Api.Debug;

/// <summary>
/// Represents a debug value that can be displayed in the UI.
/// </summary>
public class SimpleDebugValue : DebugValue
{
    private const int MaxDisplayLength = 1000;
    private const string NullValueString = "<NULL>";

    internal SimpleDebugValue(string name, Func<object> getValueFunc, object value)
        : base(name, getValueFunc)
    {
        // Long strings are cut to 997 characters plus "...", so the display is exactly 1000
        // characters. Shorter strings and all other types go through GetValueAsString.
        this.DisplayValue = value is string stringValue
            && stringValue.Length > MaxDisplayLength
            ? stringValue[..(MaxDisplayLength - 3)] + "..."
            : this.GetValueAsString(value);
    }

    public override string DisplayValue { get; }

    /// <summary>
    /// Null shows as "&lt;NULL&gt;". Dates use the user culture instead of the invariant ToString.
    /// </summary>
    protected override string GetValueAsString(object value) =>
        value switch
        {
            DateTime dateTimeValue => dateTimeValue.ToStringInUserCulture(), // Use user culture for dates
            _ => value?.ToString() ?? NullValueString,
        };
}
