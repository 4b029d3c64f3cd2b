using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// An event of a service as its designer builds it; parameters can be added until it is turned into
    /// <see cref="IEventData"/> through the context.
    /// </summary>
    public sealed class DesignerEvent
    {
        public DesignerEvent(string id, string name, ITypeReference result)
        {
            Id = id;
            Name = name;
            Result = result;
        }

        /// <summary>
        /// Rebuilds the event from its data, parameters in the order the data holds them.
        /// </summary>
        public DesignerEvent(IEventData data)
            : this(data.Id, data.Name, data.Result)
        {
            foreach (var parameter in data.Parameters.Values)
            {
                Parameters.Add(new DesignerEventParameter(parameter.Name, parameter.TypeReference));
            }
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference Result { get; }

        public IList<DesignerEventParameter> Parameters { get; } = new List<DesignerEventParameter>();
    }
}
