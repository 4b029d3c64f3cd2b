namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the Folder table of a solution file of the previous major version (a zipped SQLite
    /// database). A folder of a project or of another folder.
    /// </summary>
    [Serializable]
    public class Folder
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
    }
}
