using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// Lets a function designer reach other items of the solution at design time.
    /// </summary>
    public interface IDesignTimeInteroperability
    {
        bool TryGetDataFromReferenceItem<T>(object value, out T data);

        IReadOnlyDictionary<string, object> GetServiceFunctionParameterInitialValues(string serviceId, string serviceFunctionId);

        IReadOnlyDictionary<string, IDesignerProperty> GetServiceFunctionParameterAttributes(string serviceId, string serviceFunctionId, IReadOnlyDictionary<string, IDesignerProperty> properties);
    }
}
