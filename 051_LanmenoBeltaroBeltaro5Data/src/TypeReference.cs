namespace Lanmeno.Beltaro.Beltaro5.Data
{
    /// <summary>
    /// A Beltaro 5 type: a compiled type (TypeName), a list (ListItemType), a custom type
    /// (CustomTypeId) or a generated type (Properties).
    /// </summary>
    public class TypeReference
    {
        /// <summary>
        /// The stored name of a compiled type, "Namespace.Type, Assembly".
        /// </summary>
        public string TypeName { get; set; }

        public TypeReference ListItemType { get; set; }

        public string CustomTypeId { get; set; }

        public TypeProperty[] Properties { get; set; } = [];
    }

    public class TypeProperty
    {
        public string Name { get; set; }

        public TypeReference Type { get; set; }
    }
}
