using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// The compiled expression is semantically analysed in order to determine the type returned.
    /// </summary>
    internal class RuntimeTypeEvaluator : RuntimeEvaluator
    {
        /// <summary>
        /// Only passes both dependencies to the base evaluator; all type analysis happens in
        /// ExecuteAsync.
        /// </summary>
        public RuntimeTypeEvaluator(ReferenceExtractor referenceExtractor, ScopedData scopedData)
            : base(referenceExtractor, scopedData)
        {
        }

        /// <summary>
        /// Get the runtime data for the expression.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to interrupt the operation before completion.</param>
        /// <returns>The runtime data for the expression.</returns>
        public async Task<RuntimeData> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Every failure, including cancellation (OperationCanceledException derives from
            // Exception), ends as a failure result rather than propagating to the caller.
            try
            {
                // If there are any invalid references, we cannot compile the expression, so just return the parsed expression
                if (referenceExtractor.ContainsInvalidReferences)
                {
                    return RuntimeData.CreateFailure(this, "Expression contains invalid references.");
                }

                // Handle the special case where the entire expression is a single reference
                string parsedExpression = referenceExtractor.GetParsedExpression(out string syntaxExpression, out IList<IReference> references).RemoveExpression();
                // If the trimmed expression is exactly one reference's full name, its type is the
                // reference's declared type, so no compilation is needed.
                if (references.Count == 1 && parsedExpression.Trim() == references.First().GetFullName())
                {
                    return RuntimeData.CreateSuccess(syntaxExpression, ResultType.CreateSuccess(references.First().Type));
                }

                // Compilation and semantic analysis are CPU-bound, so they run on a pool thread;
                // the token also prevents the task from starting once cancellation is requested.
                return await Task.Run(() => CalculateRuntimeData(cancellationToken), cancellationToken).ConfigureAwait(false);
            }
            catch (AggregateException ae)
            {
                // Inner messages are flattened into one string, e.g. inner messages "A" and "B"
                // give "A, B".
                return RuntimeData.CreateFailure(this, string.Join(", ", ae.InnerExceptions.Select(ex => ex.Message)));
            }
            catch (Exception ex)
            {
                return RuntimeData.CreateFailure(this, ex.Message);
            }
        }

        /// <summary>
        /// Calculate the runtime data for the expression.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to interrupt the operation before completion.</param>
        /// <returns>The runtime data for the expression.</returns>
        private RuntimeData CalculateRuntimeData(CancellationToken cancellationToken)
        {
            // Generate code for the expression
            BuildSyntaxTree(cancellationToken, out SyntaxTree syntaxTree, out IList<TextSpan> referencePlaceholders);

            // Use the runtime to check whether there are any errors and get the result type
            ResultType resultType = GetResultTypeFromSemanticModel(syntaxTree, cancellationToken);

            // A failed type keeps the user's {0...n} form; a resolved type reports the compiled
            // expression text with placeholders renumbered.
            return RuntimeData.CreateSuccess
            (
                formattedCompiledExpression: resultType.Status == ResultStatus.Failure
                    ? GetFormattedParsedExpression()
                    : GetFormattedRuntimeExpression(GetExpressionSyntax(syntaxTree).ToFullString(), referencePlaceholders),
                resultType: resultType
            );
        }

        /// <summary>
        /// Get the expression syntax with references in expression syntax format - {0...n}.
        /// </summary>
        private string GetFormattedParsedExpression()
        {
            referenceExtractor.GetParsedExpression(out string syntaxExpression, out _);
            return syntaxExpression;
        }

        /// <summary>
        /// Get the expression with references replaced with their runtime identifiers.
        /// </summary>
        /// <param name="expression">The expression to edit.</param>
        /// <param name="referencePlaceholders">The locations of the references within the expression.</param>
        /// <returns>The expression with references replaced with their runtime identifiers.</returns>
        private string GetFormattedRuntimeExpression(string expression, IList<TextSpan> referencePlaceholders)
        {
            string transformedExpression = expression;

            int reference = 0;
            // Spans are replaced from the last one backwards so earlier Start offsets stay valid
            // when a replacement changes the text length; the counter therefore gives the last
            // placeholder {0}, e.g. spans at 0 and 10 become {1} and {0}.
            foreach (TextSpan referenceSpan in referencePlaceholders.OrderByDescending(rp => rp.Start))
            {
                // The tripled braces produce literal braces around the number, e.g. "{0}".
                transformedExpression = transformedExpression.Remove(referenceSpan.Start, referenceSpan.Length)
                                                             .Insert(referenceSpan.Start, $"{{{reference++}}}");
            }

            return transformedExpression.ToExpression();
        }

        /// <summary>
        /// Analyse the expression and get the result type from the semantic model.
        /// </summary>
        /// <param name="syntaxTree">The expression code syntax tree.</param>
        /// <param name="cancellationToken">The cancellation token to interrupt the operation before completion.</param>
        /// <returns>The result type.</returns>
        private ResultType GetResultTypeFromSemanticModel(SyntaxTree syntaxTree, CancellationToken cancellationToken)
        {
            CSharpCompilation compilation = CreateCompilation(syntaxTree, cancellationToken);
            SemanticModel semanticModel = compilation.GetSemanticModel(syntaxTree);
            // The declared type is `var`, so its TypeInfo is the type inferred from the
            // expression.
            TypeSyntax returnType = GetVarDeclaration(syntaxTree);
            TypeInfo typeInfo = semanticModel.GetTypeInfo(returnType, cancellationToken);
            return GetTypeReference(typeInfo.Type);
        }

        /// <summary>
        /// Get the beltaro type reference of a semantic type.
        /// </summary>
        /// <param name="type">The semantic type.</param>
        /// <returns>The beltaro type reference of a semantic type.</returns>
        private ResultType GetTypeReference(ITypeSymbol type)
        {
            // A null type symbol is reported as a failure rather than passed to the lookups below.
            if (type == null)
            {
                return ResultType.CreateFailure("Type is null");
            }

            // The first non-null lookup wins: a compiled CLR type first, then a generated class,
            // then a List<T> of either.
            ITypeReference typeReference = GetCompiledTypeReference(type) ??
                                           GetGeneratedTypeReference(type) ??
                                           GetListTypeReference(type);

            if (typeReference == null)
            {
                return ResultType.CreateFailure($"Cannot determine type from [{type.Name}].");
            }

            return ResultType.CreateSuccess(typeReference);
        }

        /// <summary>
        /// Get the literal/compiled type reference for a semantic type.
        /// </summary>
        /// <param name="typeSymbol">The semantic type.</param>
        /// <returns>The literal/compiled type reference.</returns>
        private ITypeReference GetCompiledTypeReference(ITypeSymbol typeSymbol)
        {
            if (!typeSymbol.TryGetType(out Type type))
            {
                return null;
            }

            return TypeReference.Create(type);
        }

        /// <summary>
        /// Get the generated type reference for a semantic type.
        /// </summary>
        /// <param name="type">The semantic type.</param>
        /// <returns>The generated type reference.</returns>
        private ITypeReference GetGeneratedTypeReference(ITypeSymbol type)
        {
            // Generated classes are matched by name without namespace, so two generated classes
            // with the same name make SingleOrDefault throw; ExecuteAsync reports that as a
            // failure.
            string typeDisplayString = type.ToDisplayString(new SymbolDisplayFormat(typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameOnly, genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters));
            GeneratedType generatedType = expressionCode.GeneratedTypes.SingleOrDefault(gt => gt.ClassName == typeDisplayString);

            return generatedType?.Type;
        }

        /// <summary>
        /// Get the list type reference for a semantic type.
        /// </summary>
        /// <param name="type">The semantic type.</param>
        /// <returns>The list type reference.</returns>
        private ITypeReference GetListTypeReference(ITypeSymbol type)
        {
            if (!(type is INamedTypeSymbol namedType) || !namedType.IsGenericType)
            {
                return null;
            }

            // Only the first type argument is inspected, and it must itself be compiled or
            // generated; nested lists are not resolved here.
            ITypeReference innerType = GetCompiledTypeReference(namedType.TypeArguments[0]) ?? GetGeneratedTypeReference(namedType.TypeArguments[0]);

            if (innerType == null)
            {
                return null;
            }

            // With no generics option the display string omits type arguments, so only
            // System.Collections.Generic.List matches; IList<T> or other generic types return
            // null.
            string typeName = type.ToDisplayString(new SymbolDisplayFormat(typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces));
            if (typeof(List<>).Namespace + ".List" != typeName)
            {
                return null;
            }

            return TypeReference.CreateList(innerType);
        }

        /// <summary>
        /// A class to encapsulate the runtime data for an expression.
        /// </summary>
        public class RuntimeData
        {
            /// <summary>
            /// Instances are only created through the factory methods below.
            /// </summary>
            private RuntimeData()
            {
            }

            /// <summary>
            /// The result type.
            /// </summary>
            public ResultType ResultType { get; set; }

            /// <summary>
            /// The compiled expression code.
            /// </summary>
            public string FormattedCompiledExpression { get; set; }

            /// <summary>
            /// Create a RuntimeData instance for a successful compilation.
            /// </summary>
            /// <param name="formattedCompiledExpression">The compiled expression code.</param>
            /// <param name="resultType">The result type.</param>
            /// <returns>A RuntimeData instance for a successful compilation.</returns>
            internal static RuntimeData CreateSuccess(string formattedCompiledExpression, ResultType resultType)
                => new RuntimeData { FormattedCompiledExpression = formattedCompiledExpression, ResultType = resultType };

            /// <summary>
            /// Create a RuntimeData instance for a failed compilation.
            /// </summary>
            /// <param name="formattedCompiledExpression">The compiled expression code.</param>
            /// <param name="failureMessage">The failure message.</param>
            /// <returns>A RuntimeData instance for a failed compilation.</returns>
            internal static RuntimeData CreateFailure(string formattedCompiledExpression, string failureMessage)
                => new RuntimeData { FormattedCompiledExpression = formattedCompiledExpression, ResultType = ResultType.CreateFailure(failureMessage) };

            /// <summary>
            /// Create a RuntimeData instance for a failed compilation.
            /// </summary>
            /// <param name="evaluator">The runtime type evaluator.</param>
            /// <param name="failureMessage">The failure message.</param>
            /// <returns>A RuntimeData instance for a failed compilation.</returns>
            internal static RuntimeData CreateFailure(RuntimeTypeEvaluator evaluator, string failureMessage)
                => CreateFailure(evaluator.GetFormattedParsedExpression(), failureMessage);
        }
    }
}
