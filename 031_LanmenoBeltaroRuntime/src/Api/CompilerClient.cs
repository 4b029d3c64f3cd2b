using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Domain;
using System.Linq;
using System.Collections.Immutable;
using Compiler = Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

namespace Lanmeno.Beltaro.Runtime.Api
{
    /// <summary>
    /// The client for accessing information required by the Beltaro compiler.
    /// </summary>
    public sealed class CompilerClient : Compiler.ICompilerClient
    {
        /// <summary>
        /// Held by reference, so every call reads the solution's current state rather than a
        /// snapshot taken at construction.
        /// </summary>
        private readonly Solution solution;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompilerClient"/> class.
        /// </summary>
        /// <param name="solution">The solution on which to operate.</param>
        public CompilerClient(Lanmeno.Beltaro.Domain.Solution solution)
        {
            this.solution = solution;
        }

        /// <summary>
        /// Gets the resource ID of the solution settings.
        /// </summary>
        public string SettingsResourceId => ResourceIds.Settings;

        /// <summary>
        /// Gets the resource ID of the system.
        /// </summary>
        public string SystemResourceId => ResourceIds.System;

        /// <summary>
        /// Gets the definition of the solution.
        /// </summary>
        /// <returns>The definition of the solution.</returns>
        public Compiler.Solution GetSolution() =>
            new Compiler.Solution(
                solution.Id,
                solution.Name,
                solution.FullName,
                solution.Settings.Select(s => new Compiler.Setting(s.Id, s.Name, s.FullName, s.TypeReference, s.Value, () => s.GetResolvedValue())).ToImmutableArray(),
                solution.AllProcesses.Select(p => CreateProcess(p, p.SingleInstance)).ToImmutableArray(),
                solution.AllServices.Select(svc =>
                        new Compiler.Service(
                            svc.Id,
                            svc.Name,
                            svc.FullName,
                            svc.Events.Select(e => CreateProcess(e, false)).ToImmutableArray(),
                            svc.ServiceFunctions.Select(f => new Compiler.ServiceFunction(f.Id, f.Name, f.FullName, f.PluginId, f.Parameters, f.Result)).ToImmutableArray(),
                            svc.CreateCodeGenerator,
                            svc.GetServiceData
                        )
                    ).ToImmutableArray(),
                solution.AllCustomTypes.Select(ct => new Compiler.CustomType(ct.Id, ct.Name, ct.FullName, ct.ToTypeReference())).ToImmutableArray()
                );

        /// <summary>
        /// Checks whether the property value is readable.
        /// </summary>
        /// <param name="propertyValue">The value to check whether it is readable.</param>
        /// <returns><code>true</code> if the value is readable; <code>false</code> otherwise.</returns>
        public bool IsPropertyValueReadable(object propertyValue)
        {
            bool ExpressionIsReadable()
            {
                return propertyValue is CSharpExpression expression && expression.IsReadable;
            }

            // Values that are not expressions, such as literals, are always readable; an
            // expression is readable only if it is a C# expression that reports itself readable.
            return !(propertyValue is IExpression) || ExpressionIsReadable();
        }

        /// <summary>
        /// Checks whether the property value is assignable.
        /// </summary>
        /// <param name="val">The value to check whether it is assignable.</param>
        /// <returns><code>true</code> if the value is assignable; <code>false</code> otherwise.</returns>
        public bool IsPropertyValueAssignable(object val)
        {
            // Only C# expressions can be assignment targets; literals and other expression kinds
            // always return false.
            return val is CSharpExpression expression && expression.IsAssignable;
        }

        /// <summary>
        /// Gets the type of the specified property value belonging to the specified activity.
        /// </summary>
        /// <param name="componentId">The ID of the component.</param>
        /// <param name="propertyValue">The property value for which to determine the type.</param>
        /// <returns>The property value type, or <code>null</code> if the specified value does not have a type.</returns>
        public ITypeReference? GetPropertyValueType(string componentId, object propertyValue)
        {
            // Scope lookup is passed as a delegate, so the component is located only if the
            // expression asks for scope; non-C# values return null without touching the solution.
            return (propertyValue as CSharpExpression)?
                .GetResultType(() => GetDataInScope(GetComponent(componentId)));
        }

        /// <summary>
        /// Determines if the specified property value contains a dynamic/compilable expression.
        /// </summary>
        /// <param name="propertyValue">The property value to check.</param>
        /// <returns><code>true</code>if the property value contains a dynamic/compilable expression; otherwise, <code>false</code>.</returns>
        public bool IsExpression(object propertyValue)
        {
            return propertyValue is ICompilableExpression;
        }

        /// <summary>
        /// Gets all references of the specified property value.
        /// </summary>
        /// <param name="propertyValue">The property value for which to get the references.</param>
        /// <returns>The references of the specified property value.</returns>
        public IReadOnlyList<Compiler.Reference> GetReferences(object propertyValue)
        {
            // Values that are not expressions yield an empty list rather than null, so callers can
            // iterate the result without a null check.
            return (propertyValue as IExpression)?
                .References
                .Select(r => new Compiler.Reference(r.Id, r.Name, r.PropertyPath.Select(p => new Compiler.PropertySegment(p.Name, p.PropertyOperator)), r.IsValid))
                .ToImmutableArray() ??
                (IReadOnlyList<Compiler.Reference>)ImmutableArray<Compiler.Reference>.Empty;
        }

        /// <summary>
        /// Gets the compiled version of the specified expression.
        /// </summary>
        /// <param name="propertyValue">The property value containing the expression.</param>
        /// <param name="componentId">The ID of the component.</param>
        /// <param name="resolvedReferences">The references that were successfully resolved.</param>
        /// <param name="conversionStrategy">The strategy for type conversions.</param>
        /// <returns>The compiled expression, or <code>null</code> if the property value is not a compilable expression.</returns>
        public string GetCompiledExpression(object propertyValue, string componentId, string[] resolvedReferences, Compiler.IConversionStrategy conversionStrategy)
        {
            // Scope is resolved lazily here as well, so an unknown component ID throws only when
            // the expression actually needs its scope.
            if (propertyValue is ICompilableExpression expression)
                return expression.GetCompiledExpression(resolvedReferences, () => GetDataInScope(GetComponent(componentId)), conversionStrategy);
            else
                return null;
        }

        /// <summary>
        /// Throws InvalidOperationException when no component in the solution has this ID; the
        /// search walks all descendants on every call.
        /// </summary>
        private Component GetComponent(string componentId)
        {
            return solution.GetDescendantsOfType<Component>().First(c => c.Id == componentId);
        }

        /// <summary>
        /// Only functions and services carry scoped data; any other component kind yields null
        /// scope.
        /// </summary>
        private static ScopedData GetDataInScope(Component component)
        {
            return component is Function
                ? ((Function)component).GetDataInScope()
                : component is Service
                    ? ((Service)component).GetDataInScope()
                    : null;
        }

        /// <summary>
        /// Event processes of services are built with singleInstance false; top-level processes
        /// pass their own flag. The final argument is one minute expressed in milliseconds, 60000.
        /// </summary>
        private static Compiler.Process CreateProcess(ProcessBase process, bool singleInstance) =>
            new Compiler.Process(
                process.Id,
                process.Name,
                process.FullName,
                process.Functions.Select(CreateFunction).ToImmutableArray(),
                process.ParametersId,
                process.Parameters,
                process.ResultId,
                process.Result,
                singleInstance,
                (int)TimeSpan.FromMinutes(1).TotalMilliseconds
                );

        /// <summary>
        /// Recurses through execution paths, so nested functions inside each path are converted to
        /// the same shape at every depth.
        /// </summary>
        private static Compiler.Function CreateFunction(Function function) =>
            new Compiler.Function(
                function.Id,
                function.Name,
                function.FullName,
                function.ExecutionPaths.Select(ep =>
                        new Compiler.ExecutionPath(
                            ep.Id,
                            ep.Name,
                            ep.FullName,
                            ep.PluginId,
                            ep.Functions.Select(CreateFunction).ToImmutableArray(),
                            ep.Result,
                            ep.ConstitutesControlFlow
                        )
                    ).ToImmutableArray(),
                function.GetComponentType(),
                function.Result,
                function.CreateCodeGenerator,
                function.GetFunctionData
                );
    }
}
