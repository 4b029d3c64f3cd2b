using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Compiler;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a function for code generation.
    /// </summary>
    internal abstract class Function : CodeItem<Domain.Function>
    {
        protected readonly Solution solution;
        private readonly Lazy<Data> dataLoader;

        protected Function(Domain.Function domainFunction, Process process) : base(domainFunction)
        {
            Process = process ?? throw new ArgumentNullException(nameof(process));
            ExecutionPaths = new ExecutionPaths();
            solution = Process.Project.Solution;
            // Emit runs at most once, the first time FullMethodName or Parameters is read, even
            // with several threads; its reference assemblies join the solution's set only then.
            dataLoader = new Lazy<Data>(() => {
                var (fullMethodName, parameters, referenceAssemblies) = Emit();
                // A null or empty list of reference assemblies is skipped.
                if (referenceAssemblies != null && referenceAssemblies.Any())
                    solution.ReferenceAssemblies.Add(referenceAssemblies.ToArray());
                return new Data { FullMethodName = fullMethodName, Parameters = parameters };
            }, isThreadSafe: true);
        }

        public Process Process { get; }

        /// <summary>
        /// Gets an object that can be used to track execution paths through the function.
        /// </summary>
        public ExecutionPaths ExecutionPaths { get; }

        /// <summary>
        /// Gets the fully qualified method name.
        /// </summary>
        public string FullMethodName => dataLoader.Value.FullMethodName;

        /// <summary>
        /// Gets the parameters of the function (or null if the function returns void).
        /// </summary>
        public IEnumerable<ParameterDeclaration> Parameters => dataLoader.Value.Parameters;

        /// <summary>
        /// Gets the code represented by this object.
        /// </summary>
        protected abstract (string, IEnumerable<ParameterDeclaration>, IEnumerable<Assembly>) Emit();

        private class Data
        {
            public string FullMethodName { get; set; }
            public IEnumerable<ParameterDeclaration> Parameters { get; set; }
        }
    }
}
