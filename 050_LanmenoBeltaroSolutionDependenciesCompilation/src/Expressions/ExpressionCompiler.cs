/*
 * Works out whether a parsed expression compiles and what type its value has. Compile rejects bad
 * syntax or references at once; otherwise CreateCompilation wraps the expression in a generated
 * method with one typed parameter per reference, and rewrites any system function calls that need
 * it. The error diagnostics decide failure. On success, the inferred type of the local holding the
 * result is mapped back to a type reference. One TypeNameWriter is shared through a compile: it
 * names types and collects assemblies while the code is written, then resolves generated types
 * back to their references. ExpressionEvaluator uses CreateCompilation too.
 */
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// Compiles a parsed expression with Roslyn, each reference standing as a variable of its
    /// type, to find whether it compiles and the type of its value. The compiled expression is the
    /// parsed one in brackets: the compiler fills its placeholders with the code of the
    /// references.
    /// </summary>
    public sealed class ExpressionCompiler : IExpressionCompiler
    {
        /// <summary>
        /// ExpressionEvaluator looks up the emitted class and method by these two names, so they
        /// must match the template in CreateCompilation.
        /// </summary>
        internal const string ClassName = "Expression";
        internal const string MethodName = "Evaluate";
        /// <summary>
        /// The template declares this local with var, so its symbol's type is the expression's own
        /// type, not the object the method returns.
        /// </summary>
        private const string ResultVariableName = "expressionResult";

        private readonly ITypeReferenceFactory typeReferenceFactory;

        public ExpressionCompiler(ITypeReferenceFactory typeReferenceFactory)
        {
            this.typeReferenceFactory = typeReferenceFactory;
        }

        /// <summary>
        /// The token also goes to Task.Run, so a token already cancelled stops the work before
        /// Compile starts.
        /// </summary>
        public Task<ICompiledExpressionInfo> CompileAsync(IParsedExpressionInfo parsedExpressionInfo, CancellationToken cancellationToken = default) =>
            Task.Run(() => Compile(parsedExpressionInfo, cancellationToken), cancellationToken);

        private ICompiledExpressionInfo Compile(IParsedExpressionInfo parsedExpressionInfo, CancellationToken cancellationToken)
        {
            // The bracketed text is returned even on failure, so a caller always gets the compiled
            // form of what it passed.
            var compiledExpression = "(" + parsedExpressionInfo.ParsedExpression + ")";
            // Syntax is checked before references, so an expression with both faults reports the
            // syntax error.
            if (!parsedExpressionInfo.IsSyntaxValid)
                return new CompiledExpressionInfo(false, compiledExpression, "Expression contains invalid syntax.", null);
            if (!parsedExpressionInfo.IsReferencesValid)
                return new CompiledExpressionInfo(false, compiledExpression, "Expression contains invalid references.", null);

            // A fresh writer per compile keeps the generated classes and assemblies of one
            // expression apart from another's.
            var typeNames = new TypeNameWriter();
            (var compilation, compiledExpression) = CreateCompilation(parsedExpressionInfo, typeNames, cancellationToken);
            // The compilation holds just the one tree written by CreateCompilation, or its
            // rewritten replacement.
            var syntaxTree = compilation.SyntaxTrees.Single();
            // Only errors fail the compile; warnings are ignored. Several errors are joined one
            // per line.
            var errors = compilation.GetDiagnostics(cancellationToken).Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
            if (errors.Count > 0)
                return new CompiledExpressionInfo(false, compiledExpression, string.Join(Environment.NewLine, errors.Select(e => e.GetMessage())), null);

            // The declarator is a local in a method body, so the declared symbol is an
            // ILocalSymbol. For example, with reference0 an int, "(reference0 + 1)" gives int.
            var declarator = GetResultDeclarator(syntaxTree, cancellationToken);
            var resultType = ((ILocalSymbol)compilation.GetSemanticModel(syntaxTree).GetDeclaredSymbol(declarator, cancellationToken)).Type;
            return new CompiledExpressionInfo(true, compiledExpression, null, GetTypeReference(resultType, typeNames));
        }

        /// <summary>
        /// Single expects exactly one declarator named expressionResult in the tree, which is the
        /// one the template writes.
        /// </summary>
        private static VariableDeclaratorSyntax GetResultDeclarator(SyntaxTree syntaxTree, CancellationToken cancellationToken) =>
            syntaxTree.GetRoot(cancellationToken).DescendantNodes().OfType<VariableDeclaratorSyntax>()
                .Single(v => v.Identifier.Text == ResultVariableName);

        /// <summary>
        /// Each call of the form x.Name(...) is checked against the system functions of x's .NET
        /// type. The first one with the same method name that requires rewriting is used. Calls
        /// whose base has no known type are left alone.
        /// </summary>
        private static ExpressionSyntax RewriteSystemFunctions(ExpressionSyntax expression, SemanticModel semanticModel)
        {
            // The semantic model belongs to the unrewritten compilation, so lookups run on the
            // original nodes; each invocation node is unique, so the dictionary keys cannot clash.
            var rewrites = expression.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>()
                .Select(invocation => (Invocation: invocation, Function:
                    invocation.Expression is MemberAccessExpressionSyntax memberAccess &&
                    semanticModel.GetTypeInfo(memberAccess.Expression).Type is { } baseType
                        ? FunctionBase.GetSystemFunctions(GetType(baseType))
                            .FirstOrDefault(f => f.RequireRewriting && f.Method == memberAccess.Name.Identifier.Text)
                        : null))
                .Where(r => r.Function != null)
                .ToDictionary(r => r.Invocation, r => r.Function);
            // ReplaceNodes passes each rewrite a node whose inner calls are already rewritten, so
            // nested calls are all handled. With nothing to rewrite, the same instance comes back,
            // which CreateCompilation tests for.
            return rewrites.Count == 0
                ? expression
                : expression.ReplaceNodes(rewrites.Keys, (original, rewritten) => rewrites[original].Rewrite(rewritten).NormalizeWhitespace());
        }

        /// <summary>
        /// Gives the text of an expression with its reference variables as placeholders again and
        /// its other braces doubled.
        /// </summary>
        private static string ToParsedExpression(ExpressionSyntax expression) =>
            string.Concat(expression.DescendantTokens().Select(token =>
                token.IsKind(SyntaxKind.IdentifierToken) && Regex.Match(token.Text, @"^reference(\d+)$") is { Success: true } match
                    ? token.LeadingTrivia.ToFullString() + "{" + match.Groups[1].Value + "}" + token.TrailingTrivia.ToFullString()
                    : token.ToFullString().Replace("{", "{{").Replace("}", "}}")));

        /// <summary>
        /// Creates the compilation of a class whose Evaluate method takes the value of each
        /// reference, in order, and returns the expression's value.
        /// </summary>
        internal static (CSharpCompilation Compilation, string CompiledExpression) CreateCompilation(IParsedExpressionInfo parsedExpressionInfo, TypeNameWriter typeNames, CancellationToken cancellationToken)
        {
            // The list fixes the order: the index of each reference is both its placeholder number
            // and its parameter number.
            var references = parsedExpressionInfo.References.ToList();
            // Types int and string give "int reference0, string reference1". Naming a generated
            // type also records its class and assembly in the writer.
            var parameters = references.Select((r, i) => $"{typeNames.GetTypeName(r.Type)} reference{i}");
            // Format turns "{0} + {1}.Length" into "reference0 + reference1.Length" and turns
            // doubled braces back into single ones.
            var expression = string.Format(parsedExpressionInfo.ParsedExpression, references.Select((_, i) => (object)("reference" + i)).ToArray());
            // Interpolation runs left to right, so the parameter list is built before ClassesCode
            // is read. That lets the generated types its names need appear in the code.
            var code = $$"""
                namespace {{CodeNames.Namespace}}
                {
                    public static class {{ClassName}}
                    {
                        public static object {{MethodName}}({{string.Join(", ", parameters)}})
                        {
                            var {{ResultVariableName}} = ({{expression}});
                            return {{ResultVariableName}};
                        }
                    }
                {{typeNames.ClassesCode}}
                }
                """;
            var syntaxTree = CSharpSyntaxTree.ParseText(code, cancellationToken: cancellationToken);
            // A new Guid gives each compilation its own assembly name, so several emitted
            // assemblies can be loaded side by side; the references come from the assemblies the
            // writer collected.
            var compilation = CSharpCompilation.Create("Expression_" + Guid.NewGuid().ToString("N"), [syntaxTree],
                Compiler.GetMetadataReferences(typeNames.Assemblies), new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // A system function that the value's type doesn't have (e.g. ToInt64() of a decimal)
            // is rewritten into a call that compiles; the compiled expression is then the
            // rewritten one.
            var resultExpression = GetResultDeclarator(syntaxTree, cancellationToken).Initializer.Value;
            // The value is the bracketed expression as written, so the rewritten node and its text
            // keep the brackets.
            var rewrittenExpression = RewriteSystemFunctions(resultExpression, compilation.GetSemanticModel(syntaxTree));
            // Reference equality: RewriteSystemFunctions hands back the same node when it changes
            // nothing.
            if (rewrittenExpression == resultExpression)
                return (compilation, "(" + parsedExpressionInfo.ParsedExpression + ")");
            // The rewritten tree replaces the original in the compilation, so the diagnostics and
            // the result type come from the code that actually runs.
            var rewrittenTree = syntaxTree.GetRoot(cancellationToken).ReplaceNode(resultExpression, rewrittenExpression).SyntaxTree;
            // ToParsedExpression turns referenceN back into {N}; the brackets come from the node
            // itself, which matches the unrewritten form.
            return (compilation.ReplaceSyntaxTree(syntaxTree, rewrittenTree), ToParsedExpression(rewrittenExpression));
        }

        /// <summary>
        /// Gets the type reference of a type the expression's value has: the generated type a
        /// class was written for, a list of its content type, or the .NET type.
        /// </summary>
        private ITypeReference GetTypeReference(ITypeSymbol type, TypeNameWriter typeNames)
        {
            // Without "global::" the name matches the keys the writer holds for generated types,
            // such as "Namespace.Type".
            var fullName = type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat).Replace("global::", string.Empty);
            if (typeNames.GetGeneratedTypeReference(fullName) is { } generatedType)
                return generatedType;
            // Any List<T> becomes a list reference of its mapped content type; List<int>, for
            // example, becomes a list of compiled int. Other generic types fall through to a
            // compiled reference.
            if (type is INamedTypeSymbol { IsGenericType: true } listType &&
                listType.ConstructedFrom.ToDisplayString() == "System.Collections.Generic.List<T>")
                return typeReferenceFactory.CreateList(GetTypeReference(listType.TypeArguments[0], typeNames));
            return typeReferenceFactory.CreateCompiled(GetType(type));
        }

        /// <summary>
        /// Maps a symbol to a runtime Type, falling back to object whenever it cannot be loaded.
        /// Arrays are rebuilt from their element type, and generic types are built from the open
        /// definition with recursively mapped arguments.
        /// </summary>
        private static Type GetType(ITypeSymbol type)
        {
            if (type is IArrayTypeSymbol arrayType)
                return GetType(arrayType.ElementType).MakeArrayType();
            if (type is not INamedTypeSymbol namedType || type.ContainingAssembly == null)
                return typeof(object);
            // The open definition is loaded by assembly-qualified name, e.g.
            // "System.Collections.Generic.List`1" plus the assembly's display name for List<int>;
            // MakeGenericType then adds int.
            var definition = Type.GetType(GetMetadataName(namedType.ConstructedFrom) + ", " + type.ContainingAssembly.Identity.GetDisplayName());
            if (definition == null)
                return typeof(object);
            return namedType.IsGenericType
                ? definition.MakeGenericType(namedType.TypeArguments.Select(GetType).ToArray())
                : definition;
        }

        /// <summary>
        /// Nested types are joined with "+", as runtime names use, e.g. "Ns.Outer+Inner";
        /// MetadataName keeps the arity suffix such as "`1".
        /// </summary>
        private static string GetMetadataName(INamedTypeSymbol type) =>
            type.ContainingType != null
                ? GetMetadataName(type.ContainingType) + "+" + type.MetadataName
                : (type.ContainingNamespace.IsGlobalNamespace ? string.Empty : type.ContainingNamespace.ToDisplayString() + ".") + type.MetadataName;
    }
}
