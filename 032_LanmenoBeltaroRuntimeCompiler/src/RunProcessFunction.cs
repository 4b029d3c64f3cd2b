/*
 * Generates C# source for a function that runs another process of the same solution from inside a
 * process. The outer Emit hands the domain function and solution to a nested source writer, asks
 * it for a method named "Execute", and returns the code after passing it through the function
 * resolver's GetUniqueMethodName. The writer finds the target process by id among every project's
 * processes and fills a method-body template with that process's names. Its parameters are the
 * used data properties sorted by name, followed by the function context and two parent-context
 * parameters.
 */
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Runtime.Compiler.Templates;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Implementation of Function that handles emitting code for a Run Process function.
    /// </summary>
    internal class RunProcessFunction : Function
    {
        /// <summary>
        /// These names are given both to the template and to the parameter declarations, so the
        /// generated body and the generated signature refer to the same parameters.
        /// </summary>
        public const string ParentProcessContextParameterName = "parentProcessContext__";
        public const string ParentExecutionContextParameterName = "parentExecutionContext__";

        /// <summary>
        /// Initializes a new instance of the <see cref="RunProcessFunction"/> class.
        /// </summary>
        /// <param name="domainFunction">The associated domain function object.</param>
        /// <param name="process">The process in which this function appears.</param>
        public RunProcessFunction(Domain.Function domainFunction, Process process) : base(domainFunction, process)
        {
        }
        protected override (string Code, IEnumerable<ParameterDeclaration> Parameters, IEnumerable<Assembly> Assemblies) Emit()
        {
            var (code, parameters, assemblies) = new RunProcessFunctionSourceWriter(DomainItem, solution).Emit("Execute", true, true);
            // The emitted code is not returned directly; the resolver's result takes its place.
            return (
                solution.FunctionResolver.GetUniqueMethodName(this, code),
                parameters,
                assemblies
            );
        }
        /// <summary>
        /// Responsible for emitting the source code for Run Process functions.
        /// </summary>
        private class RunProcessFunctionSourceWriter : ComponentSourceWriter
        {
            private readonly Domain.Function domainFunction;
            private readonly Solution solution;

            /// <summary>
            /// Initializes a new instance of the <see cref="RunProcessFunctionSourceWriter"/> class.
            /// </summary>
            /// <param name="domainFunction">The associated domain function object.</param>
            /// <param name="solution">The solution to which the function belongs.</param>
            public RunProcessFunctionSourceWriter(Domain.Function domainFunction, Solution solution) : base(solution?.TypeResolver, domainFunction.Output)
            {
                this.domainFunction = domainFunction ?? throw new ArgumentNullException(nameof(domainFunction));
                this.solution = solution ?? throw new ArgumentNullException(nameof(solution));
            }
            /// <summary>
            /// Properties marked Unused are dropped. Both the template and GetParameters read this
            /// property, so both see the same parameters in the same name order. It is recomputed
            /// on every access.
            /// </summary>
            private IEnumerable<ParameterDeclaration> FunctionParameters =>
               domainFunction.Data.Properties
                    .Where(p => p.ValueUsage != Domain.MemberUsage.Unused)
                    .Select(p => ParameterDeclaration.Create(p.Name, p.TypeReference, p.Value, typeResolver))
                    .OrderBy(param => param.Name);

            protected override (string Method, IEnumerable<Assembly> Assemblies) GetMethodMetadata()
            {
                // The component type needs a public parameterless constructor. If it does not
                // implement IRunProcessFunction, the cast yields null and the next line throws.
                var functionInstance = Activator.CreateInstance(domainFunction.GetComponentType()) as IRunProcessFunction;
                // The function data tells the instance which process it runs, and the code
                // compares only that reference's Id.
                var processToRunId = functionInstance.GetProcessReference(domainFunction.GetFunctionData()).Id;
                // Every process id is parsed as a GUID, so a malformed id anywhere throws. Single
                // throws unless exactly one process matches.
                var processToRun = solution.Projects.SelectMany(proj => proj.Processes).Single(proc => Guid.Parse(proc.Id) == processToRunId);
                var methodBodyTemplate = new RunProcessMethodBodyTemplate
                {
                    FunctionParameters = FunctionParameters,
                    FunctionContextParameterName = ParameterDeclaration.FunctionContext.ParameterName,
                    ProcessToRunQualifiedPath = processToRun.DomainItem.FullName,
                    ProcessToRunInputTypeName = processToRun.InputTypeName,
                    ProcessToRunProcessTypeName = processToRun.ProcessTypeName,
                    ProcessToRunExecuteMethodName = "Execute",
                    ParentProcessContextParameterName = ParentProcessContextParameterName,
                    ParentExecutionContextParameterName = ParentExecutionContextParameterName
                };
                // Trimming with the newline characters strips only leading and trailing carriage
                // returns and line feeds. This call adds no assembly references.
                return (methodBodyTemplate.TransformText().Trim(System.Environment.NewLine.ToCharArray()), Enumerable.Empty<Assembly>());
            }

            protected override IEnumerable<ParameterDeclaration> GetParameters()
            {
                // The collection initializer appends the three context parameters after the sorted
                // function parameters, so they always come last in the signature.
                return new List<ParameterDeclaration>(FunctionParameters)
                {
                    ParameterDeclaration.FunctionContext,
                    ParameterDeclaration.Create(ParentProcessContextParameterName, typeof(IProcessContext), null, typeResolver),
                    ParameterDeclaration.Create(ParentExecutionContextParameterName, typeof(ExecutionContext), null, typeResolver)
                };
            }
        }
    }
}
