/*
 * Compiles a domain function into C# method source, together with the parameters it declares and
 * the assemblies it needs. Emit sets a temporary type-lookup callback on the shared type resolver
 * and writes an "Execute" method through FunctionSourceWriter. When the code generator reports
 * reference properties, the method is reparsed with Roslyn, matching parameter types are wrapped
 * in Reference<T>, and their declarations are marked as passed by reference. The result goes to
 * the function resolver for a unique method name, and the finally block clears the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;
using Domain = Lanmeno.Beltaro.Domain;
using PluginCommon = Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// The default function used to compile the function node in BELTARO
    /// </summary>
    class DefaultFunction : Function
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultFunction"/> class.
        /// </summary>
        /// <param name="domainFunction">The domain function.</param>
        /// <param name="process">The domain process containing the function.</param>
        public DefaultFunction(Domain.Function domainFunction, Domain.Process process)
            : base(domainFunction, process)
        {
        }

        /// <summary>
        /// Emits the code for this component.
        /// </summary>
        protected override (string, IEnumerable<ParameterDeclaration>, IEnumerable<System.Reflection.Assembly>) Emit()
        {
            try
            {
                // The callback lets the resolver infer a C# expression's result type from the data
                // in this function's scope. Values that are not expressions give null.
                solution.TypeResolver.GetTypeReferenceCallback = value =>
                {
                    return (value as Domain.CSharpExpression)?.GetResultType(() => DomainItem.GetDataInScope());
                };

                var codeGenerator = DomainItem.CreateCodeGenerator();

                (string method, IEnumerable<ParameterDeclaration> parameterDeclarations, IEnumerable<System.Reflection.Assembly> assemblies)? writerResult =
                    new FunctionSourceWriter(codeGenerator, solution.TypeResolver).Emit("Execute", true, true);

                var method = writerResult.Value.method;
                var parameterDeclarations = writerResult.Value.parameterDeclarations;
                var assemblies = writerResult.Value.assemblies;

                // Only generators that implement IReferencePropertyCodeGenerator can have
                // parameters that need rewriting.
                if (codeGenerator is IReferencePropertyCodeGenerator referencePropertyCodeGenerator)
                {
                    method = RewriteMethodReferenceParameters(referencePropertyCodeGenerator, method, parameterDeclarations);
                }

                // The resolver receives the rewritten text, so any Reference<T> parameter types
                // are part of what it sees.
                return (solution.FunctionResolver.GetUniqueMethodName(this, method),
                    parameterDeclarations,
                    assemblies);
            }
            finally
            {
                // Clearing the callback in finally stops this function's scope from affecting
                // later type lookups, even when emission throws.
                solution.TypeResolver.GetTypeReferenceCallback = null;
            }
        }

        private string RewriteMethodReferenceParameters(
            IReferencePropertyCodeGenerator referencePropertyCodeGenerator,
            string method,
            IEnumerable<ParameterDeclaration> parameterDeclarations)
        {
            if (!referencePropertyCodeGenerator.ReferencePropertyIds.Any())
            {
                // Optimisation for functions having no reference properties
                return method;
            }

            // The method text is parsed as a standalone compilation unit. Its first member must be
            // a method declaration, otherwise the cast gives null and the check below throws.
            var methodSyntax = Microsoft.CodeAnalysis.CSharp.CSharpSyntaxTree
                .ParseText(method)
                .GetCompilationUnitRoot()
                .Members[0] as Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax;

            if (methodSyntax == null)
            {
                throw new Exception("Cannot parse code to method declaration.");
            }

            var parameters = new List<Microsoft.CodeAnalysis.CSharp.Syntax.ParameterSyntax>();
            for (int i = 0; i < methodSyntax.ParameterList.Parameters.Count; ++i)
            {
                var parameter = methodSyntax.ParameterList.Parameters[i];
                string methodParameterName = parameter.Identifier.ToString();

                // A parameter is rewritten only if a used property's name, turned into an
                // identifier, equals the parameter name and the property's id is listed in
                // ReferencePropertyIds.
                if (DomainItem.Data.Properties.FirstOrDefault(p =>
                        p.ValueUsage != PluginCommon.ValueUseOption.NotUsed &&
                        p.Name.CreateValidIdentifier() == methodParameterName &&
                        referencePropertyCodeGenerator.ReferencePropertyIds.Contains(p.Id)) is object)
                {
                    var origType = parameter.Type;
                    // For example, "int count" becomes
                    // "Lanmeno.Beltaro.Common.SDK.System.Properties.Reference<int> count".
                    var newType = Microsoft.CodeAnalysis.CSharp.SyntaxFactory
                                    .ParseTypeName("Lanmeno.Beltaro.Common.SDK.System.Properties.Reference<" + parameter.Type.ToString() + ">");

                    // WithTriviaFrom carries the original type's surrounding whitespace and
                    // comments over to the new type.
                    parameter = parameter.WithType(newType.WithTriviaFrom(origType));

                    // The matching declaration is changed in place, so the caller's
                    // parameterDeclarations reflect pass-by-reference. First throws if no
                    // declaration has this name.
                    parameterDeclarations
                        .First(p => p.ParameterName == methodParameterName)
                        .SetPassAsReference();
                }
                // Parameters with no matching reference property are kept unchanged and in their
                // original order.
                parameters.Add(parameter);
            }

            // Only the parameter list is replaced. Modifiers, return type and body come from the
            // parsed method.
            return methodSyntax.WithParameterList(
                Microsoft.CodeAnalysis.CSharp.SyntaxFactory.ParameterList(
                    Microsoft.CodeAnalysis.CSharp.SyntaxFactory.SeparatedList(parameters)
                    )).ToFullString();
        }
    }
}
