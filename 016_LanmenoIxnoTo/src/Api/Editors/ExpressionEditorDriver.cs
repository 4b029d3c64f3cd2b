using System;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.IxnoTo.Api.Editors.ExpressionEditor;
using Lanmeno.Beltaro.Domain.Extensions;
using IExpression = Lanmeno.Beltaro.Interfaces.Plugin.Contexts.IExpression;

namespace Lanmeno.IxnoTo.Api.Editors
{
    /// <summary>
    /// An implementation of <see cref="IExpressionEditor"/>.
    /// Displays the expression editor window and allows the user to modify the provided value.
    /// </summary>
    internal sealed class ExpressionEditorDriver : IExpressionEditor
    {
        private readonly UIController controller;
        private readonly Func<ScopedData> getScopedData;

        /// <summary>
        /// Create an instance of this type.
        /// </summary>
        /// <param name="controller">The UI controller for the component being edited.</param>
        /// <param name="getScopedData">A func that returns the scoped data for the component being edited.</param>
        public ExpressionEditorDriver(UIController controller, Func<ScopedData> getScopedData)
        {
            this.controller = controller;
            this.getScopedData = getScopedData;
        }

        /// <summary>
        /// Displays the expression editor window to modify the provided value.
        /// </summary>
        /// <param name="originalValue">The original value being edited.</param>
        /// <param name="modifiedValue">The value given by the user in the expression editor.</param>
        /// <returns>True if the user accepts the value, false if they cancel.</returns>
        public bool EditExpression(object originalValue, out IExpression modifiedValue)
        {
            // The using block disposes the editor window on both the accept and the cancel path.
            using (var expressionEditor = new ExpressionEditor.ExpressionEditor(controller))
            {
                // Scoped data is fetched on each edit, so the editor sees the values in scope when
                // it opens, not when this driver was built.
                if (expressionEditor.Execute(originalValue, getScopedData.Invoke(), out CSharpExpression expr, null))
                {
                    modifiedValue = expr;
                    return true;
                }
                else
                {
                    // An out parameter must be assigned on every path, so a cancelled edit reports
                    // null together with false.
                    modifiedValue = null;
                    return false;
                }
            }
        }
    }
}
