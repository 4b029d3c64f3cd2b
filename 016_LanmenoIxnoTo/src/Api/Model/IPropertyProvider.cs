/*
 * Exposes the data in scope and looks up designer properties by name.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.IxnoTo.Api.Model
{
    public interface IPropertyProvider
    {
        ScopedData DataInScope { get; }

        IDesignerProperty GetProperty(string name);
    }
}
