using System.Collections;
using Newtonsoft.Json;

namespace Lanmeno.IxnoTo.Api.Debug;

/// <summary>
/// Represents a debug value of an object or a list, shown by its type or its item count and read
/// out as JSON.
/// </summary>
public class ComplexDebugValue : DebugValue
{
    internal ComplexDebugValue(string name, Func<object> getValueFunc, object value)
        : base(name, getValueFunc)
    {
        IsList = value is IEnumerable;
        DisplayValue = IsList
            ? $"Count = {((IEnumerable)value).Cast<object>().Count()}"
            : $"{{{value.GetType().Name}}}";
    }

    public override string DisplayValue { get; }

    public override bool IsList { get; }

    protected override string GetValueAsString(object value) =>
        JsonConvert.SerializeObject(value, Formatting.Indented);
}
