using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// The expression is compiled and the resulting value is obtained.
    /// </summary>
    internal class RuntimeValueEvaluator : RuntimeEvaluator
    {
        /// <summary>
        /// The references in the expression.
        /// </summary>
        private IList<IReference> references;

        /// <summary>
        /// The assembly containing the compiled expression code.
        /// </summary>
        private Assembly assembly;

        /// <summary>
        /// Only passes both dependencies to the base evaluator; compilation is deferred until the
        /// first ExecuteAsync call.
        /// </summary>
        public RuntimeValueEvaluator(ReferenceExtractor referenceExtractor, ScopedData scopedData)
            : base(referenceExtractor, scopedData)
        {
        }

        /// <summary>
        /// Get the result of the expression.
        /// </summary>
        /// <param name="referenceValues">The values for any references in the expression.</param>
        /// <param name="cancellationToken">The cancellation token to interrupt the operation before completion.</param>
        /// <returns>The result of the expression.</returns>
        public async Task<object> ExecuteAsync(IDictionary<string, object> referenceValues, CancellationToken cancellationToken)
        {
            // Unlike the type evaluator, failures here are thrown to the caller rather than
            // wrapped in a result.
            try
            {
                // If there are any invalid references, we cannot compile the expression, so just throw
                if (referenceExtractor.ContainsInvalidReferences)
                {
                    throw new Exception("Expression contains invalid references.");
                }

                // The assembly is compiled on the first call and reused for later calls with
                // different reference values.
                if (assembly == null)
                    await Task.Run(() => GetCompiledAssembly(cancellationToken), cancellationToken).ConfigureAwait(false);

                return ExecuteMethod(referenceValues);
            }
            catch (AggregateException ae)
            {
                // Messages are flattened, and the original exception is kept as the inner
                // exception; other exceptions propagate unchanged.
                throw new Exception(string.Join(", ", ae.InnerExceptions.Select(ex => ex.Message)), ae);
            }
        }

        /// <summary>
        /// Get the references in the expression.
        /// </summary>
        private IEnumerable<IReference> References
        {
            get
            {
                // The references are read lazily from the extractor on first use.
                if (references == null)
                    referenceExtractor.GetParsedExpression(out _, out references);

                return references;
            }
        }

        /// <summary>
        /// Run the method in the compiled assembly.
        /// </summary>
        /// <param name="referenceValues">The values for any references in the expression.</param>
        /// <returns>The result of the expression.</returns>
        private object ExecuteMethod(IDictionary<string, object> referenceValues)
        {
            // A null dictionary is treated as empty, so every parameter receives its type's
            // default value.
            referenceValues = referenceValues ?? new Dictionary<string, object>();

            List<object> methodParameters = new List<object>();

            // Invoke is positional, so this must enumerate references in the same order as
            // ReplaceMethodDeclaration, which uses the same GetUniqueOrdered call.
            foreach (IReference reference in References.GetUniqueOrdered(includeSystemReferences: false))
            {
                Type destinationType = GetDestinationType(reference.Type);
                string referenceName = reference.GetFullName();

                // A missing value becomes the destination type's default; a supplied value is
                // converted to the destination type.
                object resultValue = referenceValues.TryGetValue(referenceName, out object referenceValue)
                    ? destinationType.ConvertValue(referenceName, referenceValue, true)
                    : destinationType.GetDefaultValue();

                methodParameters.Add(resultValue);
            }

            // The class is found by simple name among the public types of the compiled assembly.
            Type beltaroExpressionType = assembly
                .GetExportedTypes()
                .SingleOrDefault(t => t.Name == ExpressionCode.EvaluateClassName);

            MethodInfo evaluateMethod = beltaroExpressionType?.GetMethod(ExpressionCode.EvaluateMethodName);

            // Evaluate is static, hence the null target.
            return evaluateMethod.Invoke(null, methodParameters.ToArray());
        }

        /// <summary>
        /// Get the C# type that the reference's beltaro type maps to.
        /// </summary>
        /// <param name="referenceType">The beltaro reference type.</param>
        /// <returns>The C# type that the reference's beltaro type maps to.</returns>
        private Type GetDestinationType(ITypeReference referenceType)
        {
            if (referenceType.IsCompiled)
            {
                return referenceType.GetUnderlyingType();
            }
            else if (referenceType.IsList)
            {
                // A concrete List<T> is built so the value can be passed to the IList<T> parameter
                // that GetTypeName declares.
                return typeof(List<>).MakeGenericType(GetDestinationType(referenceType.GetEnumerableContentType()));
            }
            else if (referenceType.IsGenerated)
            {
                // Generated types resolve from the compiled assembly, so this needs the assembly
                // to be loaded, as it is after GetCompiledAssembly.
                return assembly
                    .GetExportedTypes()
                    .SingleOrDefault(t => t.Name == expressionCode.GeneratedTypes[referenceType.Id].ClassName);
            }
            else
            {
                throw new NotImplementedException($"Cannot determine type from [{referenceType}].");
            }
        }

        /// <summary>
        /// Get the expression with references replaced with their runtime identifiers.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="referencePlaceholders">The locations of the references within the expression.</param>
        /// <returns>The expression with references replaced with their runtime identifiers.</returns>
        private string GetFormattedRuntimeExpression(string expression, IList<TextSpan> referencePlaceholders)
        {
            string transformedExpression = expression;

            // Placeholders are sorted by position and replaced from last to first so earlier
            // offsets stay valid; placeholder i is paired with entry i of the reversed reference
            // list.
            referencePlaceholders = referencePlaceholders.OrderBy(rp => rp.Start).ToList();

            List<IReference> referencesInOrder = References.Reverse().ToList();
            for (int i = referencePlaceholders.Count - 1; i >= 0; i--)
            {
                TextSpan referenceSpan = referencePlaceholders[i];
                IReference reference = referencesInOrder[i];

                // System variable references keep their placeholder text unchanged.
                if (!(reference is SystemVariableReference))
                    transformedExpression = transformedExpression.Remove(referenceSpan.Start, referenceSpan.Length)
                                                                 .Insert(referenceSpan.Start, GetParameterName(reference));
            }

            return transformedExpression;
        }

        /// <summary>
        /// Transform the semantic model to replace the expression in the code.
        /// </summary>
        /// <remarks>The runtime needs the correct code for the parameters as references, not as 0...n, that's why we use the semantic model.</remarks>
        private SyntaxTree ReplaceExpression(SyntaxTree syntaxTree, IList<TextSpan> referencePlaceholders)
        {
            ExpressionSyntax oldExpressionSyntax = GetExpressionSyntax(syntaxTree);

            string formattedSyntaxExpression = GetFormattedRuntimeExpression(oldExpressionSyntax.ToFullString(), referencePlaceholders);
            // Doubled braces are collapsed to single ones, e.g. "{{" becomes "{".
            formattedSyntaxExpression = formattedSyntaxExpression.Replace("{{", "{").Replace("}}", "}");

            ExpressionSyntax newExpressionSyntax = SyntaxFactory.ParseExpression(formattedSyntaxExpression);

            return syntaxTree.GetRoot()
                             .ReplaceNode(oldExpressionSyntax, newExpressionSyntax)
                             .SyntaxTree;
        }

        /// <summary>
        /// Transformation to replace `var` with `object` so we can apply something to the return type.
        /// </summary>
        /// <remarks>The runtime advises the return type as `object` to allow us to apply manipulations to the result.</remarks>
        private SyntaxTree ReplaceVarExpressionDeclaration(SyntaxTree syntaxTree)
        {
            // Replace `var` in the Evaluate method with `object` so we can apply something to the return type
            TypeSyntax returnTypeSyntax = GetVarDeclaration(syntaxTree);

            // NormalizeWhitespace reformats the whole tree, which is why the placeholder spans
            // must be consumed by ReplaceExpression before this runs.
            return syntaxTree.GetRoot()
                             .ReplaceNode(returnTypeSyntax, SyntaxFactory.ParseTypeName(typeof(object).GetCodeName()))
                             .NormalizeWhitespace()
                             .SyntaxTree;
        }

        /// <summary>
        /// Transformation to replace the method parameters with the references so they can be passed to the compiled method.
        /// </summary>
        /// <remarks>The runtime method parameter syntax is easier for the user to manipulate, we convert it to actual references when running.</remarks>
        private SyntaxTree ReplaceMethodDeclaration(SyntaxTree syntaxTree)
        {
            // Create a comma-separated parameter list containing the references we need
            // This expression's declaration is contained within a well-defined method signature, we need to inject the references into the parameters.
            // eg. public static object Evaluate(object param1, IList<Repository.Entity.MyTable> param2) {...}
            IEnumerable<IReference> uniqueReferences = References.GetUniqueOrdered(includeSystemReferences: false);
            // With no references the generated method keeps its original parameter list.
            if (!uniqueReferences.Any())
            {
                return syntaxTree;
            }

            // The default SeparatedSyntaxList is empty, so Add builds the list from scratch.
            SeparatedSyntaxList<ParameterSyntax> parameters = default;
            foreach (IReference reference in uniqueReferences)
            {
                ParameterSyntax newParameter = SyntaxFactory.Parameter(SyntaxFactory.Identifier(GetParameterName(reference)))
                    .WithType(GetTypeSyntax(reference.Type))
                    .NormalizeWhitespace();
                    
                parameters = parameters.Add(newParameter);
            }

            // Only the first method named Evaluate receives the new parameter list.
            MethodDeclarationSyntax oldMethodDeclarationSyntax = syntaxTree.GetRoot()
                .DescendantNodes()
                .OfType<MethodDeclarationSyntax>()
                .FirstOrDefault(md => md.Identifier.ValueText == ExpressionCode.EvaluateMethodName);

            return syntaxTree.GetRoot()
                .ReplaceNode(oldMethodDeclarationSyntax, oldMethodDeclarationSyntax.WithParameterList(SyntaxFactory.ParameterList(parameters)))
                .SyntaxTree;
        }

        /// <summary>
        /// Get a parameter type syntax node.
        /// </summary>
        /// <param name="typeReference">The beltaro type reference.</param>
        /// <returns>A parameter type syntax node.</returns>
        private TypeSyntax GetTypeSyntax(ITypeReference typeReference)
        {
            return SyntaxFactory.ParseTypeName(GetTypeName(typeReference));
        }

        /// <summary>
        /// Get the code name of a beltaro type reference.
        /// </summary>
        /// <param name="typeReference">The beltaro type reference.</param>
        /// <returns>The code name of a beltaro type reference.</returns>
        private string GetTypeName(ITypeReference typeReference)
        {
            if (typeReference.IsCompiled)
            {
                return typeReference.GetUnderlyingType().GetCodeName();
            }
            else if (typeReference.IsList)
            {
                // The list type is fully qualified, e.g. "System.Collections.Generic.IList<" +
                // inner name + ">", so the generated code needs no using directive for it.
                return typeof(IList<>).Namespace + ".IList<" + GetTypeName(typeReference.GetEnumerableContentType()) + ">";
            }
            else if (typeReference.IsGenerated)
            {
                return expressionCode.GeneratedTypes[typeReference.Id].ClassName;
            }
            else
            {
                throw new NotImplementedException($"Cannot determine type name from [{typeReference}].");
            }
        }

        /// <summary>
        /// Get the compiled assembly containing the expression code.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to interrupt the operation before completion.</param>
        private void GetCompiledAssembly(CancellationToken cancellationToken)
        {
            // The assembly is only built once per evaluator.
            if (assembly != null) return;

            // Generate code for the expression
            BuildSyntaxTree(cancellationToken, out SyntaxTree syntaxTree, out IList<TextSpan> referencePlaceholders);

            // The order matters: ReplaceExpression uses spans measured on the tree from
            // BuildSyntaxTree, and the later rewrites change the text layout.
            syntaxTree = ReplaceExpression(syntaxTree, referencePlaceholders);
            syntaxTree = ReplaceVarExpressionDeclaration(syntaxTree);
            syntaxTree = ReplaceMethodDeclaration(syntaxTree);

            CSharpCompilation compilation = CreateCompilation(syntaxTree, cancellationToken);
            using (MemoryStream ms = new MemoryStream())
            {
                // The assembly is emitted to memory only; on failure all diagnostics are joined,
                // one per line.
                EmitResult result = compilation.Emit(ms);

                if (!result.Success)
                {
                    if (result.Diagnostics.Any())
                        throw new Exception(string.Join(Environment.NewLine, result.Diagnostics.Select(d => d.ToString())));
                    else
                        throw new Exception("Cannot emit assembly.");
                }

                // The assembly is loaded from bytes into the current AppDomain, where it remains
                // loaded.
                assembly = Assembly.Load(ms.ToArray());
            }
        }

        /// <summary>
        /// Create a code-friendly name for a reference variable.
        /// </summary>
        /// <param name="reference">The reference.</param>
        private static string GetParameterName(IReference reference)
        {
            // The minus sign of a negative hash code is replaced because it cannot appear in an
            // identifier, e.g. -123 gives "_123"; parameter declarations and the rewritten
            // expression must yield the same name for each reference.
            string desiredName = reference.GetHashCode().ToString().Replace("-", "_");
            return Names.GetValidName(reference.GetFullName()) + "_" + desiredName;
        }
    }
}
