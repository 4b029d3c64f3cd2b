namespace Lanmeno.Beltaro.Interfaces.Compilation.BeltaroSystem;

/// <summary>
/// The type of the value a system function returns: either a known type, or unknown where the result type follows
/// the base value (for example the Max of a list).
/// </summary>
public sealed class TypeInfo
{
    private TypeInfo(Type type)
    {
        Type = type;
    }

    public static TypeInfo StringType { get; } = new TypeInfo(typeof(string));

    public static TypeInfo Int32Type { get; } = new TypeInfo(typeof(int));

    public static TypeInfo Int64Type { get; } = new TypeInfo(typeof(long));

    public static TypeInfo DoubleType { get; } = new TypeInfo(typeof(double));

    public static TypeInfo DecimalType { get; } = new TypeInfo(typeof(decimal));

    public static TypeInfo BooleanType { get; } = new TypeInfo(typeof(bool));

    public static TypeInfo DateTimeType { get; } = new TypeInfo(typeof(DateTime));

    public static TypeInfo UnknownType { get; } = new TypeInfo(null);

    /// <summary>
    /// Gets the returned type, or null when it is unknown.
    /// </summary>
    public Type Type { get; }

    public bool IsKnownType => Type != null;

    public static TypeInfo CreateKnownType(Type type)
    {
        return new TypeInfo(type);
    }
}
