/*
 * Context for reference handling. It offers a name utility, the component's type register as type
 * reference factory, a custom type registry over the component's solution and a value resolver
 * that reads scoped data on demand. Unlike a designer context, it has no expression factory,
 * transaction manager or expression editor.
 */
using ICustomTypeRegistry = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.ICustomTypeRegistry;
using INameUtility = Lanmeno.Beltaro.Interfaces.Plugin.Types.INameUtility;
using IReferenceContext = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IReferenceContext;
using ITypeReferenceFactory = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReferenceFactory;
using IValueResolver = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IValueResolver;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    internal sealed class ReferenceContext : Context, IReferenceContext
    {
        public ReferenceContext(Component component)
            : base(component)
        {
            CustomTypeRegistry = new CustomTypeRegistry(component.GetSolution());
            ValueResolver = new ValueResolver(component, TypeReferenceFactory, GetScopedData);
        }

        public INameUtility NameUtility { get; } = AssemblyResolution.Resolver.Get<INameUtility>();
        public ITypeReferenceFactory TypeReferenceFactory => Component.TypeRegister;
        public ICustomTypeRegistry CustomTypeRegistry { get; }
        public IValueResolver ValueResolver { get; }
    }
}
