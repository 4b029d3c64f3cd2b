namespace Lanmeno.Beltaro.Beltaro5.Data
{
    public class Service
    {
        public string Name { get; set; }

        /// <summary>
        /// The full name of the Beltaro 5 component type.
        /// </summary>
        public string TypeFullName { get; set; }

        public ServiceData Data { get; set; }

        /// <summary>
        /// The processes that handle the service's events.
        /// </summary>
        public ServiceEvent[] ServiceEvents { get; set; } = [];
    }

    public class ServiceData
    {
        public PropertyData[] Properties { get; set; } = [];

        public EventData[] Events { get; set; } = [];
    }

    public class EventData
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public TypeReference ResultType { get; set; }

        /// <summary>
        /// The type of the data the event passes to its handler.
        /// </summary>
        public TypeReference DataType { get; set; }
    }

    /// <summary>
    /// A process that handles one event of its service.
    /// </summary>
    public class ServiceEvent
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The Id of the handled event.
        /// </summary>
        public string EventId { get; set; }

        public Function[] Functions { get; set; } = [];
    }
}
