namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// The designer context of a service.
    /// </summary>
    public interface IServiceDesignerContext : IDesignerContext
    {
    }
}
