namespace Lanmeno.Beltaro.Persistence.Model.Beltaro5
{
    using System;

    /// <summary>
    /// A row of the Setting table of a solution file of the previous major version (a zipped SQLite
    /// database). A solution setting; TypeReference holds the serialized type reference and, for a
    /// secret setting, Value is empty and the encrypted value is a SecretSettingValue.
    /// </summary>
    [Serializable]
    public class Setting
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TypeReference { get; set; }
        public string Value { get; set; }
        public bool Secret { get; set; }
    }
}
