namespace Lanmeno.Beltaro.Common.SDK.Interfaces.System.Services
{
    /// <summary>
    /// Marks a service provider as one of Beltaro's own system services.
    /// </summary>
    public interface ISystemServiceProvider
    {
    }
}
