using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;

namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// The entry point of a function plugin: the host creates its designer and code generator through it. A null data asks
    /// for a new designer with the provider's defaults.
    /// </summary>
    public interface IFunctionProvider
    {
        string Name { get; }

        string SearchKeywords { get; }

        string Category { get; }

        IFunctionDesigner CreateDesigner(IFunctionDesignerContext context, IFunctionData data);

        IFunctionCodeGenerator CreateCodeGenerator();

        IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context);

        bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData);
    }
}
