using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The stored data of an event of a service.
    /// </summary>
    public class ImmutableEventData : IEventData
    {
        public ImmutableEventData(string id, string name, ITypeReference dataType, ITypeReference resultType)
        {
            Id = id;
            Name = name;
            DataType = dataType;
            ResultType = resultType;
        }

        /// <summary>
        /// Copies the given data, or returns it if it already is stored data.
        /// </summary>
        public static ImmutableEventData From(IEventData data)
        {
            return data as ImmutableEventData ?? new ImmutableEventData(data.Id, data.Name, data.DataType, data.ResultType);
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference DataType { get; }

        public ITypeReference ResultType { get; }
    }
}
