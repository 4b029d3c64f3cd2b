namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The functions that run when an event of a service is raised.
    /// </summary>
    public class ServiceEvent : ProcessBase
    {
        public ServiceEvent(string name, string key, string id = null)
            : base(name, id)
        {
            Key = key;
        }

        /// <summary>
        /// The id of the event, as the service's provider gave it.
        /// </summary>
        public string Key { get; set; }
    }
}
