/*
 * Creates a process context derived from a given parent context.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IProcessContextFactory
    {
        IProcessContext Create(IProcessContext parentContext);
    }
}
