using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Collects the method body that a function's code generator writes, and the assemblies that body needs.
    /// </summary>
    public class FunctionBuilder : IFunctionBuilder
    {
        private readonly IFunctionData functionData;
        private readonly TypeResolver typeResolver;
        private readonly CodeDomHelpers helpers;
        private readonly StringBuilder methodBody = new StringBuilder();
        private readonly List<Assembly> assembliesToReference = new List<Assembly>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBuilder"/> class
        /// </summary>
        /// <param name="functionData">The data of the function being generated.</param>
        /// <param name="typeResolver">Resolves the names of types used by the function.</param>
        /// <param name="helpers">Makes the identifiers of the method parameters.</param>
        public FunctionBuilder(IFunctionData functionData, TypeResolver typeResolver, CodeDomHelpers helpers)
        {
            this.functionData = functionData;
            this.typeResolver = typeResolver;
            this.helpers = helpers;
        }

        /// <summary>
        /// Gets the method body written so far.
        /// </summary>
        public string MethodBody => methodBody.ToString();

        /// <summary>
        /// Gets the assemblies that the method body needs.
        /// </summary>
        public IEnumerable<Assembly> AssembliesToReference => assembliesToReference;

        /// <summary>
        /// Gets or sets a value indicating whether only the output of the execution paths is returned.
        /// </summary>
        public bool ReturnExecutionPathOutputOnly { get; set; }

        /// <inheritdoc/>
        public string ContextParamName => typeResolver.ContextParamName;

        /// <inheritdoc/>
        public string ExecutionPathOutParamName => typeResolver.ExecutionPathOutParamName;

        /// <inheritdoc/>
        public void AddCode(string code)
        {
            methodBody.AppendLine(code);
        }

        /// <inheritdoc/>
        public void AddAssemblyReference(Type type)
        {
            if (!assembliesToReference.Contains(type.Assembly))
                assembliesToReference.Add(type.Assembly);
        }

        /// <summary>
        /// Gets the identifier that the method uses for the given property or execution path;
        /// parameters are named with the same helper, so the two always match.
        /// </summary>
        public string GetParamName(string name)
        {
            return helpers.CreateValidIdentifier(name);
        }

        /// <inheritdoc/>
        public string GetTypeName(ITypeReference typeReference)
        {
            return typeResolver.GetCodeTypeName(typeReference);
        }
    }
}
