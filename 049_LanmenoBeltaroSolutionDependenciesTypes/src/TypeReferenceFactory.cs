using System;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Types
{
    /// <summary>
    /// Creates the type references of the solution dependencies. The program registers it as its
    /// <see cref="ITypeReferenceFactory"/> by this class's name.
    /// </summary>
    public class TypeReferenceFactory : ITypeReferenceFactory
    {
        public ITypeReference CreateCompiled(Type type)
        {
            return new CompiledTypeReference(type);
        }

        public ITypeReference CreateList(ITypeReference enumerableType)
        {
            return new ListTypeReference(enumerableType);
        }

        public ITypeReference CreateGenerated(params ITypeProperty[] properties)
        {
            return new GeneratedTypeReference(properties);
        }

        public ITypeProperty CreateTypeProperty(TypePropertyDetail detail)
        {
            return new TypeProperty(detail.Id, detail.Name, detail.TypeReference, detail.Access);
        }

        public ITypeReferenceBuilder CreateBuilder()
        {
            return new GeneratedTypeBuilder();
        }
    }
}
