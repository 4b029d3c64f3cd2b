/*
 * Base for designer contexts handed to plugins. At construction it builds a custom type registry,
 * a value resolver and an expression factory, all tied to the component. The type reference
 * factory is read from the component's type register on each access. TransactionManager and
 * ExpressionEditor throw NotSupportedException unless a subclass overrides them.
 */
using ICustomTypeRegistry = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.ICustomTypeRegistry;
using IDesignerContext = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IDesignerContext;
using IExpressionEditor = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpressionEditor;
using IExpressionFactory = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpressionFactory;
using INameUtility = Lanmeno.Beltaro.Interfaces.Plugin.Types.INameUtility;
using ITransactionManager = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.ITransactionManager;
using ITypeReferenceFactory = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReferenceFactory;
using IValueResolver = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IValueResolver;

namespace Lanmeno.Beltaro.Domain.Contexts
{
    public abstract class DesignerContext : Context, IDesignerContext
    {
        protected DesignerContext(Component component)
            : base(component)
        {
            CustomTypeRegistry = new CustomTypeRegistry(component.GetSolution());
            // GetScopedData is passed as a delegate, so scoped data is read when it is needed
            // rather than captured now. Component is already set by the base constructor, so
            // TypeReferenceFactory can be read here.
            ValueResolver = new ValueResolver(component, TypeReferenceFactory, GetScopedData);
            ExpressionFactory = new ExpressionFactory(GetScopedData);
        }

        /// <summary>
        /// Resolved once for each context instance.
        /// </summary>
        public INameUtility NameUtility { get; } = AssemblyResolution.Resolver.Get<INameUtility>();
        public ITypeReferenceFactory TypeReferenceFactory => Component.TypeRegister;
        public ICustomTypeRegistry CustomTypeRegistry { get; }
        public IValueResolver ValueResolver { get; }
        public IExpressionFactory ExpressionFactory { get; }
        public virtual ITransactionManager TransactionManager => throw new NotSupportedException();
        public virtual IExpressionEditor ExpressionEditor => throw new NotSupportedException();
    }
}
