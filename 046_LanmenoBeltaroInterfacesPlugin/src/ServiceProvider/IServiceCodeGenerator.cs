namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// Writes the code of a service.
    /// </summary>
    public interface IServiceCodeGenerator
    {
    }
}
