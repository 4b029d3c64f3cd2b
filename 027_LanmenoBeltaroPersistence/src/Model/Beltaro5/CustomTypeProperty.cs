namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the CustomTypeProperty table of a solution file of the previous major version (a zipped
    /// SQLite database). A property of a custom type; TypeReference holds the serialized type
    /// reference.
    /// </summary>
    [Serializable]
    public class CustomTypeProperty
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CustomTypeId { get; set; }
        public string TypeReference { get; set; }
        public string DefaultValue { get; set; }
    }
}
