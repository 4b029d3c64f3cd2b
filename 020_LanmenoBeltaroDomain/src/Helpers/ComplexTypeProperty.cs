/*
 * Pairs a property name with a mapping id, which resolves to a type key through the converter's
 * mapping table.
 */
namespace Lanmeno.Beltaro.Domain.Helpers
{
    internal class ComplexTypeProperty
    {
        public ComplexTypeProperty(string name, int typeMapping)
        {
            Name = name;
            TypeMapping = typeMapping;
        }

        public string Name { get; }

        public int TypeMapping { get; }
    }
}
