namespace Lanmeno.Beltaro.Beltaro5.Data
{
    public class Function
    {
        public string Name { get; set; }

        /// <summary>
        /// The full name of the Beltaro 5 component type.
        /// </summary>
        public string TypeFullName { get; set; }

        public bool IsObsolete { get; set; }

        public FunctionData Data { get; set; }
    }

    public class FunctionData
    {
        public PropertyData[] Properties { get; set; } = [];

        public TypeReference Output { get; set; }

        public ExecutionPathData[] ExecutionPaths { get; set; } = [];
    }

    public class ExecutionPathData
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public TypeReference Result { get; set; }

        /// <summary>
        /// The name of an IterationHint value.
        /// </summary>
        public string IterationHint { get; set; }

        /// <summary>
        /// The functions that run on this path, in order.
        /// </summary>
        public Function[] Functions { get; set; } = [];
    }

    public class PropertyData
    {
        public string Id { get; set; }

        public PropertyDataValue Value { get; set; }

        public TypeReference TypeReference { get; set; }

        /// <summary>
        /// The name of a ValueUseOption value.
        /// </summary>
        public string ValueUsage { get; set; }

        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// A property value as Beltaro 5 stored it: the JSON of the value and the name of its type.
    /// </summary>
    public class PropertyDataValue
    {
        /// <summary>
        /// The stored type name, "Namespace.Type, Assembly"; null when the property holds no value.
        /// </summary>
        public string ValueType { get; set; }

        /// <summary>
        /// The JSON of the value, as a JsonElement once read.
        /// </summary>
        public object Value { get; set; }

        public bool IsCSharpExpression { get; set; }

        public bool IsJsonExpression { get; set; }

        public bool IsTypeReference { get; set; }
    }
}
