/*
 * Settable data for one parameter: its name, two type-name strings, a default value kept as text,
 * and two flags.
 */
namespace Lanmeno.Beltaro.Runtime.SDK.Descriptors
{
    public class ParameterDescriptor
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string CompiledTypeName { get; set; }
        public string DefaultValue { get; set; }
        public bool IsComplex { get; set; }
        public bool IsCollection { get; set; }
    }
}
