namespace Lanmeno.Beltaro.Interfaces.Plugin.Runtime
{
    /// <summary>
    /// The run context of a service; it holds the parameters the service runs with.
    /// </summary>
    public interface IServiceContext : IRunContext
    {
        bool TryGetParameterValue<T>(string parameterName, out T value);
    }
}
