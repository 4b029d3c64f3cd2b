/*
 * Bundles the host services a designer can call: naming, type references and custom types, value
 * resolution, creating and editing expressions, and transactions. IFunctionDesignerContext and
 * IServiceDesignerContext extend it.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Contexts
{
    /// <summary>
    /// What a designer may use from the host.
    /// </summary>
    public interface IDesignerContext
    {
        INameUtility NameUtility { get; }

        ITypeReferenceFactory TypeReferenceFactory { get; }

        ICustomTypeRegistry CustomTypeRegistry { get; }

        IValueResolver ValueResolver { get; }

        IExpressionFactory ExpressionFactory { get; }

        ITransactionManager TransactionManager { get; }

        IExpressionEditor ExpressionEditor { get; }
    }
}
