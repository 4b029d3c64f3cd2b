/*
 * Exposes the solution's custom types to plugins as type references. Because Select is lazy,
 * CustomTypes converts every type again on each enumeration.
 */
using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;
using ICustomTypeRegistry = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.ICustomTypeRegistry;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    internal sealed class CustomTypeRegistry : ICustomTypeRegistry
    {
        private readonly Solution solution;

        public CustomTypeRegistry(Solution solution)
        {
            this.solution = solution;
        }

        public IEnumerable<ITypeReference> CustomTypes => solution.AllCustomTypes
            .Select(x => x.ToTypeReference());
    }
}
