using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Domain.TypePropertyHelpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A C# expression written as "=code", whose variables refer to the data in scope.
    /// </summary>
    [Serializable]
    public class CSharpExpression : IExpression, ISerializable
    {
        private static readonly Regex variableRegex = new Regex(ExpressionParser.variableMatchRegex, RegexOptions.Compiled);
        private readonly string expression;

        private CSharpExpression(string expression, IEnumerable<IReference> references)
        {
            this.expression = expression ?? string.Empty;
            References = references.ToList();
        }

        protected CSharpExpression(SerializationInfo info, StreamingContext context)
            : this(info.GetString("expression"), Enumerable.Empty<IReference>())
        {
        }

        /// <summary>
        /// Creates an expression, taking as its references the data in scope that its variables name.
        /// </summary>
        public static CSharpExpression Create(string expression, ScopedData scopedData)
        {
            var variables = variableRegex.Matches(expression ?? string.Empty).Select(m => m.Groups["variablePath"].Value).ToList();
            var references = scopedData?.References
                .Where(r => variables.Any(v => v == r.Name || v.StartsWith(r.Name + ".")))
                ?? Enumerable.Empty<IReference>();

            return new CSharpExpression(expression, references);
        }

        public bool HasReferences => References.Any();

        public IEnumerable<IReference> References { get; }

        /// <summary>
        /// Whether the expression is a single variable, such as "=Function1.Name".
        /// </summary>
        public bool IsSimpleExpression => expression.RefValue() != null;

        public string GetExpression() => expression;

        public string GetCompiledExpression(string[] resolvedReferences, Func<ScopedData> getScopedData)
        {
            var references = References.ToArray();
            if (references.Length != resolvedReferences.Length)
                throw new Exception("The number of resolved values does not match the number of references.");

            var code = expression.RemoveExpression();
            for (int i = 0; i < references.Length; i++)
                code = Regex.Replace(code, string.Format(ExpressionParser.variableReplaceRegex, Regex.Escape(references[i].Name)), resolvedReferences[i]);

            return code;
        }

        public ITypeReference GetResultType(Func<ScopedData> getScopedData)
        {
            return expression.GetExpressionType(getScopedData());
        }

        public IExpression UpdateReference(IReference @new, IReference old)
        {
            if (!References.Contains(old))
                return this;

            var updated = Regex.Replace(expression, string.Format(ExpressionParser.variableReplaceRegex, Regex.Escape(old.Name)), @new.Name);
            return new CSharpExpression(updated, References.Select(r => r.Equals(old) ? @new : r));
        }

        /// <summary>
        /// The runtime values are those of a debugging session, which the loader has none of.
        /// </summary>
        public Task RefreshRuntimeValues(ScopedData scopedData) => Task.CompletedTask;

        public ITypePropertyReferenceParser GetTypePropertyReferenceParser(ITypeReference typeReference)
        {
            return TypePropertyReferenceParserFactory.Instance.GetTypePropertyReferenceParser(expression, typeReference);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("expression", expression);
        }

        public override string ToString() => expression;

        public override bool Equals(object obj) => obj is CSharpExpression other && other.expression == expression;

        public override int GetHashCode() => expression.GetHashCode();
    }
}
