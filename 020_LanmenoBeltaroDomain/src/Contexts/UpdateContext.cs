/*
 * Context for updates. It gives plugins the component's type register as a type reference factory
 * and an expression factory that reads the component's scoped data on demand.
 */
using IExpressionFactory = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpressionFactory;
using IUpdateContext = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IUpdateContext;
using ITypeReferenceFactory = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReferenceFactory;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    public sealed class UpdateContext : Context, IUpdateContext
    {
        public UpdateContext(Component component)
            : base(component)
        {
            ExpressionFactory = new ExpressionFactory(GetScopedData);
        }

        public ITypeReferenceFactory TypeReferenceFactory => Component.TypeRegister;
        public IExpressionFactory ExpressionFactory { get; }
    }
}
