namespace Lanmeno.Beltaro.Persistence.SolutionUpdate.Update01;

/// <summary>
/// A type reference as the solution files of version 0 write it: "Kind:Id", for example
/// "Compiled:Int64" or "Custom:&lt;custom type id&gt;", with one "List:" in front for each list
/// level, for example "List:Compiled:String". Compared by value, so it can key the lookups of
/// updated types.
/// </summary>
internal sealed record TypeReference(string TypeKind, string Id, int ListDepth = 0)
{
    private const string ListPrefix = "List:";

    public bool IsList => ListDepth > 0;

    /// <summary>
    /// A type the designer offers for selection: a custom type, or a Beltaro built-in compiled
    /// type, which is named without an assembly (String, Int64, ...). Other compiled types are
    /// .NET types named with their assembly.
    /// </summary>
    public bool IsUserSelectableType => TypeKind is "Custom" || (TypeKind is "Compiled" && !Id.Contains(','));

    public TypeReference WithListDepth(int listDepth) => this with { ListDepth = listDepth };

    /// <summary>
    /// The type of a list's items: the same type one list level down.
    /// </summary>
    public TypeReference GetEnumerableContentType() => this with { ListDepth = ListDepth - 1 };

    public static TypeReference Parse(string value)
    {
        var listDepth = 0;
        while (value.StartsWith(ListPrefix, StringComparison.Ordinal))
        {
            value = value[ListPrefix.Length..];
            listDepth++;
        }

        // Only the first colon separates the kind, so the id may hold colons of its own.
        var separator = value.IndexOf(':');
        if (separator < 0)
            throw new FormatException($"Invalid type reference \"{value}\".");

        return new TypeReference(value[..separator], value[(separator + 1)..], listDepth);
    }

    public override string ToString() => string.Concat(Enumerable.Repeat(ListPrefix, ListDepth)) + TypeKind + ":" + Id;
}
