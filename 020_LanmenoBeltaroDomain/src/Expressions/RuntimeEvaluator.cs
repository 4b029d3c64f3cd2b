/*
 * Base for evaluators that turn a beltaro expression into compilable C#. It takes the
 * syntax-friendly text and placeholder spans from the ReferenceExtractor, strips trivia, and
 * embeds the text in the ExpressionCode template with one variable declaration per scoped
 * reference. It then runs the function and conversion rewriters, carrying the spans through each
 * step. Declaring variables walks each reference's type graph, adding every compiled type's
 * assembly to referenceAssemblyLocations and a class to the template for every generated type.
 * CreateCompilation compiles against that assembly set, so BuildSyntaxTree must run first for
 * plugin types to be referenced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Domain.Expressions.SyntaxRewriters;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Runtime.SDK.Extensions;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    /// <summary>
    /// Provides methods for compiling and evaluating a beltaro expression at runtime.
    /// </summary>
    abstract class RuntimeEvaluator
    {
        protected readonly ReferenceExtractor referenceExtractor;
        protected readonly ExpressionCode expressionCode;
        private ScopedData scopedData;
        /// <summary>
        /// File paths shared by the rewriters and the compilation. The set is seeded in the
        /// constructor and grows whenever a compiled type is declared; nothing removes entries.
        /// </summary>
        private HashSet<string> referenceAssemblyLocations;

        /// <summary>
        /// Initialises a new instance of the <see cref="RuntimeEvaluator"/> class with the specified reference extractor and scoped data.
        /// </summary>
        /// <param name="referenceExtractor">The extractor holding the references for the parameters to the expression.</param>
        /// <param name="scopedData">The data in scope for the expression.</param>
        public RuntimeEvaluator(ReferenceExtractor referenceExtractor, ScopedData scopedData)
        {
            if (referenceExtractor == null) throw new ArgumentNullException("referenceExtractor");
            if (scopedData == null) throw new ArgumentNullException("scopedData");

            this.referenceExtractor = referenceExtractor;
            this.scopedData = scopedData;

            referenceAssemblyLocations = new HashSet<string>();
            // Seeds the core library, the assembly defining IQueryable, and the one holding
            // ListByteExtensions; the set ignores duplicate paths.
            referenceAssemblyLocations.Add(typeof(object).Assembly.Location);
            referenceAssemblyLocations.Add(typeof(IQueryable).Assembly.Location);
            referenceAssemblyLocations.Add(typeof(ListByteExtensions).Assembly.Location);

            expressionCode = new ExpressionCode();
        }

        protected void BuildSyntaxTree(System.Threading.CancellationToken cancellationToken, out SyntaxTree syntaxTree, out IList<TextSpan> referencePlaceholders)
        {
            string expressionSyntaxFriendly;
            referenceExtractor.GetSyntaxFriendlyExpression(out expressionSyntaxFriendly, out referencePlaceholders);

            // Each rewriter returns a new tree plus updated placeholder spans, so the spans keep
            // pointing at the reference text after every edit.
            RemoveTriviaRewriter.ExecuteRewriter(expressionSyntaxFriendly, referencePlaceholders, out expressionSyntaxFriendly, out referencePlaceholders);

            // Building from the template also declares the variables, so their assemblies are
            // registered before the rewriters read referenceAssemblyLocations.
            syntaxTree = CreateSyntaxTreeFromTemplate(cancellationToken, expressionSyntaxFriendly);

            // Rewrite each method or function call to an invocation using the expression evaluation class
            FunctionBaseRewriter.ExecuteRewriter(syntaxTree, referencePlaceholders, referenceAssemblyLocations, out syntaxTree, out referencePlaceholders);

            // Insert parameter passing through calls to old scripts that use old conversion functions (ConvertFrom(MessageFormat.EDI) etc.)
            ConvertArgumentRewriter.ExecuteRewriter(syntaxTree, referencePlaceholders, referenceAssemblyLocations, out syntaxTree, out referencePlaceholders);
        }

        protected CSharpCompilation CreateCompilation(SyntaxTree syntaxTree, System.Threading.CancellationToken cancellationToken)
        {
            var compilation = CSharpCompilation.Create("Expression").
                AddSyntaxTrees(syntaxTree).
                AddReferences(referenceAssemblyLocations.Select(ra => MetadataReference.CreateFromFile(ra))).
                WithOptions(new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // Filters on DefaultSeverity, so only diagnostics that are errors by default stop the
            // compilation. All such messages are joined, one per line, into a single Exception.
            var emitErrors = compilation.GetDiagnostics(cancellationToken).Where(d => d.DefaultSeverity == DiagnosticSeverity.Error);
            if (emitErrors.Any())
                throw new Exception(string.Join(Environment.NewLine, emitErrors.Select(d => d.GetMessage())));

            return compilation;
        }

        /// <summary>
        /// Searches the syntax tree for an return the declaration of the executable expression.
        /// </summary>
        protected static ExpressionSyntax GetExpressionSyntax(SyntaxTree syntaxTree)
        {
            // Matches only a declaration of exactly one variable named
            // ExpressionCode.LocalDeclarationName and returns its initializer. First throws
            // InvalidOperationException when the tree holds no such declaration.
            return syntaxTree.GetRoot().DescendantNodes().
                OfType<LocalDeclarationStatementSyntax>().
                Where(declarationNode => declarationNode.Declaration.Variables.Count == 1 && declarationNode.Declaration.Variables[0].Identifier.Text == ExpressionCode.LocalDeclarationName).
                Select(declarationNode => declarationNode.Declaration.Variables[0].Initializer.Value).First();
        }

        /// <summary>
        /// Searches the syntax tree for a var declaration and returns the type.
        /// </summary>
        protected static TypeSyntax GetVarDeclaration(SyntaxTree syntaxTree)
        {
            // Same match as GetExpressionSyntax, but it returns the declared type instead of the
            // initializer.
            return syntaxTree.GetRoot().DescendantNodes().
                OfType<LocalDeclarationStatementSyntax>().
                Where(declarationNode => declarationNode.Declaration.Variables.Count == 1 && declarationNode.Declaration.Variables[0].Identifier.Text == ExpressionCode.LocalDeclarationName).
                Select(declarationNode => declarationNode.Declaration.Type).First();
        }

        private SyntaxTree CreateSyntaxTreeFromTemplate(System.Threading.CancellationToken cancellationToken, string expression)
        {
            // Reset runs before variables are added, so each build fills the template from a fresh
            // state.
            expressionCode.Reset();

            AddVariables();

            expressionCode.Expression = expression;

            return SyntaxFactory.ParseSyntaxTree(expressionCode.TransformText(), encoding: null, path: "", cancellationToken: cancellationToken);
        }

        private void AddVariables()
        {
            foreach (IReference reference in scopedData.References)
            {
                string referenceName = reference.Name;
                ITypeReference referenceType = reference.Type;

                // SingleOrDefault throws if more than one mapping's Item1 prefixes the name. A
                // mapped name keeps the reference's original type.
                var systemVariableMappedName = KeywordMapper.KeywordMappings.SingleOrDefault(m => referenceName.StartsWith(m.Item1));
                if (systemVariableMappedName != null)
                {
                    referenceName = systemVariableMappedName.Item2;
                }
                else if (referenceName.IndexOf('.') != -1)
                {
                    // A dotted name becomes a variable named by its first segment, whose type has
                    // one read-write property named by the second segment and typed as the
                    // reference. For example, Order.Total of type decimal declares Order with a
                    // property Total. Any further segments are ignored.
                    string[] referenceNameParts = reference.Name.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    referenceName = referenceNameParts[0];
                    var typeBuilder = new TypeBuilder();
                    typeBuilder.AddProperty(referenceNameParts[1], reference.Type, AccessType.ReadWrite);
                    referenceType = typeBuilder.CreateTypeReference();
                }

                AddVariable(referenceName, referenceType);
            }
        }

        private void AddVariable(string name, ITypeReference reference)
        {
            // A new set per variable, so a compiled type is walked again for each variable but
            // only once within one variable's type graph.
            string typeInfo = GetTypeInfo(reference, new HashSet<Type>());
            expressionCode.Variables.Add(new VariableDeclaration(typeInfo, name));
        }

        private string GetTypeInfo(ITypeReference reference, HashSet<Type> registeredCompiledTypes)
        {
            // The branches are checked in this order, so a compiled list type is named by its own
            // code name rather than as List<content>.
            if (reference.IsCompiled)
            {
                AddCompiledTypeReferences(reference, registeredCompiledTypes);

                // Plugins and the runtime are compiled with different versions of the framework, so get the non-namespace-specific name
                return reference.GetUnderlyingType().GetCodeName();
            }
            else if (reference.IsList)
            {
                string contentTypeInfo = GetTypeInfo(reference.GetEnumerableContentType(), registeredCompiledTypes);
                return string.Format("{0}.List<{1}>", typeof(System.Collections.Generic.List<>).Namespace, contentTypeInfo);
            }
            else if (reference.IsGenerated)
            {
                return GetGeneratedTypeDeclaration(reference, registeredCompiledTypes);
            }
            throw new NotSupportedException("Unknown reference type [" + reference.Name + "] specified.");
        }

        private void AddCompiledTypeReferences(ITypeReference reference, HashSet<Type> registeredCompiledTypes)
        {
            Type underlyingType = reference.GetUnderlyingType();
            // The type is registered before its members are visited, so a type that reaches itself
            // through a property or element type stops here instead of recursing forever.
            if (registeredCompiledTypes.Contains(underlyingType)) return;

            registeredCompiledTypes.Add(underlyingType);
            if (!referenceAssemblyLocations.Contains(underlyingType.Assembly.Location))
                referenceAssemblyLocations.Add(underlyingType.Assembly.Location);
            if (reference.IsEnumerable)
            {
                // These results are discarded; the calls are made for their side effects of adding
                // nested compiled types' assemblies and declaring nested generated types in the
                // template.
                GetTypeInfo(reference.GetEnumerableContentType(), registeredCompiledTypes);
            }
            foreach (var property in reference.GetProperties())
            {
                GetTypeInfo(property.TypeReference, registeredCompiledTypes);
            }
        }

        private string GetGeneratedTypeDeclaration(ITypeReference reference, HashSet<Type> registeredCompiledTypes)
        {
            // Generated types are shared across variables by Id, so each one is declared only once
            // per build.
            if (expressionCode.GeneratedTypes.Contains(reference.Id))
            {
                return expressionCode.GeneratedTypes[reference.Id].ClassName;
            }

            var generatedType = new GeneratedType(reference);
            // The type is added before its properties are resolved, so a property that leads back
            // to it finds it in the check above and gets its class name.
            expressionCode.GeneratedTypes.Add(generatedType);

            foreach (var property in reference.GetProperties())
            {
                string propertyTypeInfo = GetTypeInfo(property.TypeReference, registeredCompiledTypes);
                generatedType.Properties.Add(new VariableDeclaration(propertyTypeInfo, property.Name));
            }
            return generatedType.ClassName;
        }
    }
}
