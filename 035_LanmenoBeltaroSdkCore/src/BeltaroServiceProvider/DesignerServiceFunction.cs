using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// A service function as the service's designer builds it; parameters can be added until it is turned into
    /// <see cref="IServiceFunctionData"/> through the context.
    /// </summary>
    public sealed class DesignerServiceFunction
    {
        public DesignerServiceFunction(string id, string name, ITypeReference result)
        {
            Id = id;
            Name = name;
            Result = result;
        }

        /// <summary>
        /// Rebuilds the service function from its data, parameters in the order the data holds them.
        /// </summary>
        public DesignerServiceFunction(IServiceFunctionData data)
            : this(data.Id, data.Name, data.Result)
        {
            foreach (var parameter in data.Parameters.Values)
            {
                Parameters.Add(new DesignerServiceFunctionParameter(parameter.Id, parameter.Name, parameter.TypeReference));
            }
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference Result { get; }

        public IList<DesignerServiceFunctionParameter> Parameters { get; } = new List<DesignerServiceFunctionParameter>();
    }
}
