namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the CustomType table of a solution file of the previous major version (a zipped SQLite
    /// database). A custom type; its properties are CustomTypeProperty rows.
    /// </summary>
    [Serializable]
    public class CustomType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ParentId { get; set; }
    }
}
