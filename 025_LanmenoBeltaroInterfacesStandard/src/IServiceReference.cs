/*
 * Read-only identity of a service: its id, its name and a validity flag.
 */
namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    public interface IServiceReference
    {
        string Id { get; }
        string Name { get; }
        bool IsValid { get; }
    }
}
