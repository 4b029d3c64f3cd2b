namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the ExecutionPath table of a solution file of the previous major version (a zipped
    /// SQLite database). An execution path of a function, in Sequence order; DefinitionId is the key
    /// the function's provider gave it.
    /// </summary>
    [Serializable]
    public class ExecutionPath
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
        public string DefinitionId { get; set; }
        public int Sequence { get; set; }
    }
}
