using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// A parameter of a <see cref="DesignerServiceFunction"/>, with an id and a display name.
    /// </summary>
    public sealed class DesignerServiceFunctionParameter
    {
        public DesignerServiceFunctionParameter(string id, string name, ITypeReference typeReference)
        {
            Id = id;
            Name = name;
            TypeReference = typeReference;
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference TypeReference { get; }
    }
}
