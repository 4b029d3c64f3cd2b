/*
 * Represents an identified, named service with its own context that can be started and stopped;
 * Started reports whether it is running.
 */
namespace Lanmeno.Beltaro.Interfaces.Compilation.Runtime
{
    public interface IService
    {
        string Id { get; }

        string Name { get; }

        IServiceContext Context { get; }

        bool Started { get; }

        void Start();

        void Stop();
    }
}
