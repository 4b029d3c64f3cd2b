namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the Service table of a solution file of the previous major version (a zipped SQLite
    /// database). A service; ServiceData holds the serialized service data.
    /// </summary>
    [Serializable]
    public class Service
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string ServiceData { get; set; }
        public string ServiceType { get; set; }
    }
}
