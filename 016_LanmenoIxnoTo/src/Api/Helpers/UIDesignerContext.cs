/*
 * Designer context for a Function or Service that routes transactions to the item's controller and
 * opens an expression editor on request.
 */
using Lanmeno.IxnoTo.API.Editors.ExpressionEditor;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Helpers
{
    class UIDesignerContext : DesignerContext
    {
        UIItem item;

        public UIDesignerContext(Function function) : base(function.DomainItem)
        {
            this.item = function;
        }

        public UIDesignerContext(Service service) : base(service.DomainItem)
        {
            this.item = service;
        }

        public override ITransactionManager TransactionManager
        {
            get
            {
                return item.Controller;
            }
        }

        /// <summary>
        /// Returns true with the edited C# expression when the editor's Execute accepts, passing
        /// the base context's scoped data; otherwise it sets null and returns false. The editor is
        /// disposed in both cases.
        /// </summary>
        public override bool EditExpression(object originalValue, out IExpression modifiedValue)
        {
            using (var expressionEditor = new ExpressionEditor(item.Controller))
            {
                CSharpExpression value;
                if (expressionEditor.Execute(originalValue, GetScopedData(), out value))
                {
                    modifiedValue = value;
                    return true;
                }
            }

            modifiedValue = null;
            return false;
        }
    }
}
