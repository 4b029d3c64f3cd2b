namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the ServiceEvent table of a solution file of the previous major version (a zipped
    /// SQLite database). An event of a service; its functions have the event as parent.
    /// </summary>
    [Serializable]
    public class ServiceEvent
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string Key { get; set; }
    }
}
