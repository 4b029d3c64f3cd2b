/*
 * Compiles an expression on its first evaluation, emits it into memory and loads it into a
 * collectible context owned by the instance. It then calls the Evaluate method with the reference
 * values matched by full name and converted to each parameter's type. Dispose unloads the context.
 */
using System.Reflection;
using System.Runtime.Loader;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.SolutionDependencies.Compilation.Runtime;
using Microsoft.CodeAnalysis;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// Compiles an expression into an assembly of its own, loaded in a collectible load context
    /// that is unloaded on dispose, and runs it with the values given for its references by their
    /// full names (text is converted to each reference's type).
    /// </summary>
    internal sealed class ExpressionEvaluator : IExpressionEvaluator
    {
        private readonly IParsedExpressionInfo parsedExpressionInfo;
        /// <summary>
        /// No name and collectible, so Unload in Dispose can release the emitted assembly.
        /// </summary>
        private readonly AssemblyLoadContext loadContext = new(null, isCollectible: true);
        private MethodInfo evaluateMethod;

        public ExpressionEvaluator(IParsedExpressionInfo parsedExpressionInfo)
        {
            this.parsedExpressionInfo = parsedExpressionInfo;
        }

        public Task<IExpressionResult> EvaluateAsync(IDictionary<string, object> referenceValues = null, CancellationToken cancellationToken = default) =>
            Task.Run(() =>
            {
                // Compiled once per instance; later evaluations reuse the loaded method.
                evaluateMethod ??= Compile(cancellationToken);
                var references = parsedExpressionInfo.References.ToList();
                // A null dictionary or a missing name gives null, which ValueConverter passes
                // through as is.
                object GetValue(string fullName) => referenceValues != null && referenceValues.TryGetValue(fullName, out var value) ? value : null;
                // Parameter i is referenceI, so it is paired with references[i] by position.
                var arguments = evaluateMethod.GetParameters()
                    .Select((parameter, i) => ValueConverter.Convert(GetValue(references[i].FullName), parameter.ParameterType))
                    .ToArray();
                return (IExpressionResult)new ExpressionResult(evaluateMethod.Invoke(null, arguments));
            }, cancellationToken);

        public void Dispose() => loadContext.Unload();

        private MethodInfo Compile(CancellationToken cancellationToken)
        {
            var (compilation, _) = ExpressionCompiler.CreateCompilation(parsedExpressionInfo, new TypeNameWriter(), cancellationToken);
            using var assemblyStream = new MemoryStream();
            // A failed emit throws with its error messages, one per line.
            var result = compilation.Emit(assemblyStream, cancellationToken: cancellationToken);
            if (!result.Success)
                throw new Exception(string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.GetMessage())));
            // Emit leaves the stream at its end; it must be rewound before loading.
            assemblyStream.Position = 0;
            return loadContext.LoadFromStream(assemblyStream)
                .GetType(CodeNames.Namespace + "." + ExpressionCompiler.ClassName)
                .GetMethod(ExpressionCompiler.MethodName);
        }

        /// <summary>
        /// The result holds only the returned value, so there is nothing to release on Dispose.
        /// </summary>
        private sealed record ExpressionResult(object Result) : IExpressionResult
        {
            public void Dispose()
            {
            }
        }
    }
}
