using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// A parameter of a <see cref="DesignerEvent"/>; event parameters are known by name only.
    /// </summary>
    public sealed class DesignerEventParameter
    {
        public DesignerEventParameter(string name, ITypeReference typeReference)
        {
            Name = name;
            TypeReference = typeReference;
        }

        public string Name { get; }

        public ITypeReference TypeReference { get; }
    }
}
