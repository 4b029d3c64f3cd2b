/*
 * Provides design-time services for one function or service of the domain model. It creates
 * expressions by checking the text's format, works out value and expression types, and resolves
 * setting variables from the owning solution. It also reads data from the function that a simple
 * reference points to, by walking up to the enclosing process and searching it. Scoped data always
 * comes from the wrapped item. The virtual transaction and editing members throw
 * NotSupportedException at this level.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain
{
    public class DesignerContext : IDesignerContext
    {
        private DomainItem item;

        public DesignerContext(Function function)
        {
            this.item = function ?? throw new ArgumentNullException(nameof(function));
        }

        public DesignerContext(Service service)
        {
            this.item = service ?? throw new ArgumentNullException(nameof(service));
        }

        public virtual ITransactionManager TransactionManager => throw new NotSupportedException();

        public System.Collections.Generic.IEnumerable<ITypeReference> CustomTypes => this.item.GetSolution().AllCustomTypes.Select(x => x.ToTypeReference());

        public ITypeReference GetTypeReference(object value)
        {
            if (value == null) return null;
            // Expressions get their result type. Other values get the type of their runtime
            // object.
            if (value is IExpression) return GetExpressionResultType(value);
            return TypeReference.Create(value.GetType());
        }

        public Plugin.Common.IExpression CreateExpression(string originalValue)
        {
            // JSON is checked before XML, and any text matching neither becomes a C# expression.
            if (originalValue.IsJsonWithExpression()) return new JSONExpression(originalValue, GetScopedData());
            if (originalValue.IsXmlWithExpression()) return new XMLExpression(originalValue, GetScopedData());

            return CSharpExpression.Create(originalValue, GetScopedData());
        }

        public virtual bool EditExpression(object originalValue, out Plugin.Common.IExpression modifiedValue)
        {
            throw new NotSupportedException("Cannot modify dynamic value on the domain layer.");
        }

        public bool TryParsePropertyValue(IPropertyData property, out object resolvedValue)
        {
            // Constant values are returned as they are, without being treated as expressions.
            if (property.ValueUsage == Plugin.Common.ValueUseOption.Constant)
            {
                resolvedValue = property.Value;
                return true;
            }

            return this.TryParseValue(property.Value, out resolvedValue);
        }

        /// <summary>
        /// Null, non-string values and non-expression text come back unchanged with true.
        /// Expression text resolves only as a setting variable of the solution, and the result is
        /// false when there is no solution.
        /// </summary>
        public bool TryParseValue(object value, out object resolvedValue)
        {
            resolvedValue = null;

            var expression = value is IExpression ? ((IExpression)value).ToString() : value as string;
            if (expression == null || !expression.IsExpression())
            {
                resolvedValue = value;
                return true;
            }

            var solution = item.GetSolution();
            if (solution == null) return false;
            return ExpressionParser.IsValidSettingVariable(expression, solution.Settings)
                && ExpressionParser.TryGetSettingVariableValue(expression, solution.Settings, out resolvedValue);
        }

        public bool TryGetDataFromReferenceItem<T>(object value, out T data)
        {
            if (value is CSharpExpression csharpExpression && csharpExpression.IsSimpleExpression && csharpExpression.HasReferences)
            {
                // Single requires exactly one reference and throws otherwise.
                var reference = csharpExpression.References.Single();
                var referenceItem = FindReferenceItem(reference.Id);
                if (referenceItem == null)
                {
                    data = default(T);
                    return false;
                }

                // The cast holds because FindReferenceItem only matches Function items.
                return ((Function)referenceItem).CreateDesigner(null).TryGetDataForTypeReference(reference.Type, out data);
            }

            data = default(T);
            return false;
        }

        public ScopedData GetScopedData()
        {
            if (this.item is Function)
                return ((Function)this.item).GetDataInScope(false);
            else if (this.item is Service)
                return ((Service)this.item).GetDataInScope();
            return null;
        }

        public ITypeReference GetExpressionResultType(object expression)
        {
            if (expression == null) return null;
            // C# expressions compute their type with a callback that builds scoped data on demand.
            // Other expressions are typed from their text.
            if (expression is CSharpExpression)
                return (expression as CSharpExpression).GetResultType(() => this.GetScopedData());

            return ExpressionParser.GetExpressionType(expression.ToString(), this.GetScopedData());
        }

        private DomainItem FindReferenceItem(string referenceId)
        {
            var process = GetProcess();
            // The process itself is checked before its descendants, and the first match wins.
            return Enumerable.Repeat(process, 1).Concat(process.GetDescendants()).FirstOrDefault(item => DoesDomainItemMatchReferenceId(item, referenceId));
        }

        private ProcessBase GetProcess()
        {
            // The search starts at the parent, so the wrapped item itself is never returned even
            // if it is a process.
            var current = item.Parent;
            while (!(current is ProcessBase))
            {
                current = current.Parent;
            }

            return (ProcessBase)current;
        }

        private static bool DoesDomainItemMatchReferenceId(DomainItem item, string referenceId)
        {
            // Matches a function either by its own id or by the id of any of its execution paths.
            return item is Function && (item.Id == referenceId || ((Function)item).ExecutionPaths.Any(e => e.Id == referenceId));
        }
    }
}
