/*
 * One step of a path: either a named property or a list element. The private constructor means
 * instances come only from the two factory methods.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

public sealed class PathComponent
{
    private PathComponent( PathComponentType type )
    {
        this.Type = type;
    }

    public PathComponentType Type { get; }

    /// <summary>
    /// Set only by ForProperty; a list-element component leaves it null.
    /// </summary>
    public string PropertyName { get; init; }

    /// <summary>
    /// Gives "Property: Total" for ForProperty("Total") and just "ListElement" for a list element.
    /// </summary>
    public override string ToString() =>
        this.Type.ToString() + (this.Type == PathComponentType.Property ? ": " + this.PropertyName : string.Empty);

    public static PathComponent ForProperty( string propertyName ) =>
        new PathComponent( PathComponentType.Property ) { PropertyName = propertyName };

    public static PathComponent ForListElement() => new PathComponent( PathComponentType.ListElement );
}
