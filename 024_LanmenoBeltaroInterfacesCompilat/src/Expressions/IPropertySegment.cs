/*
 * Names one step of a property path: its identifier, its name and the operator used to reach it.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IPropertySegment
    {
        string Id { get; }

        string Name { get; }

        string PropertyOperator { get; }
    }
}
