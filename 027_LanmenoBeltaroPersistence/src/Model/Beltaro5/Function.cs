namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the Function table of a solution file of the previous major version (a zipped SQLite
    /// database). A function of a process, service event or execution path, in Sequence order;
    /// FunctionData holds the serialized function data.
    /// </summary>
    [Serializable]
    public class Function
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public int Sequence { get; set; }
        public string FunctionData { get; set; }
        public string FunctionType { get; set; }
    }
}
