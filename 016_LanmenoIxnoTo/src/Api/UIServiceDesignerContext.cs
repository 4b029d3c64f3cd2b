using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;

namespace Lanmeno.IxnoTo.Api
{
    /// <summary>
    /// Service designer context whose undo-aware transactions go through the wrapped item's
    /// controller.
    /// </summary>
    internal class UIServiceDesignerContext : ServiceDesignerContext
    {
        readonly Model.UIItem item;

        /// <summary>
        /// Expressions are edited in the designer's expression editor, over the data in scope of the
        /// service.
        /// </summary>
        public UIServiceDesignerContext(Model.Service item)
            : base(item.DomainItem)
        {
            this.item = item;
            ExpressionEditor = new Editors.ExpressionEditorDriver(item.Controller, () => item.DataInScope);
        }

        public override ITransactionManager TransactionManager
        {
            // Edits made through this context join the controller's transactions, so undo covers
            // them.
            get { return item.Controller; }
        }

        public override IExpressionEditor ExpressionEditor
        {
            get;
        }
    }
}
