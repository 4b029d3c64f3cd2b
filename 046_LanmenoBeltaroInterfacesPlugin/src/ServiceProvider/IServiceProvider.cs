using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;

namespace Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider
{
    /// <summary>
    /// The entry point of a service plugin. Its name clashes with System.IServiceProvider, so callers use an alias.
    /// </summary>
    public interface IServiceProvider
    {
        string Name { get; }

        string SearchKeywords { get; }

        string Category { get; }

        IServiceDesigner CreateDesigner(IServiceDesignerContext context, IServiceData data);

        IServiceCodeGenerator CreateCodeGenerator();

        IServiceData ReferencesChanged(IServiceData data, IReferenceContext context);

        bool TryUpdateToLatestVersion(IServiceData data, IUpdateContext context, out IServiceData updatedData);
    }
}
