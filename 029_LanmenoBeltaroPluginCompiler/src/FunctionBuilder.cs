using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Collects the method body that a function's code generator writes, and the assemblies that body needs.
    /// </summary>
    public class FunctionBuilder : MethodBodyBuilder, IFunctionBuilder
    {
        private readonly TypeResolver typeResolver;
        private readonly CodeDomHelpers helpers;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionBuilder"/> class
        /// </summary>
        /// <param name="functionData">The data of the function being generated.</param>
        /// <param name="typeResolver">Resolves the names of types used by the function.</param>
        /// <param name="helpers">Makes the identifiers of the method parameters.</param>
        public FunctionBuilder(IFunctionData functionData, TypeResolver typeResolver, CodeDomHelpers helpers)
        {
            this.typeResolver = typeResolver;
            this.helpers = helpers;
        }

        /// <summary>
        /// Gets or sets a value indicating whether only the output of the execution paths is returned.
        /// </summary>
        public bool ReturnExecutionPathOutputOnly { get; set; }

        /// <inheritdoc/>
        public string ContextParamName => typeResolver.ContextParamName;

        /// <inheritdoc/>
        public string ExecutionPathOutParamName => typeResolver.ExecutionPathOutParamName;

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
