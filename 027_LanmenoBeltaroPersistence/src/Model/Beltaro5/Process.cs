namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the Process table of a solution file of the previous major version (a zipped SQLite
    /// database). A process; its functions have the process as parent.
    /// </summary>
    [Serializable]
    public class Process
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public bool SingleInstance { get; set; }
        public bool ExposeAsWebService { get; set; }
    }
}
