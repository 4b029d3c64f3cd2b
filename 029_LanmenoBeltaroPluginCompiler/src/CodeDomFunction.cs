using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represente a CodeDOM-based function
    /// </summary>
    public class CodeDomFunction
    {
        /// <summary>
        /// Holds both the function data and the code that fills in the method body.
        /// </summary>
        private FunctionCodeGenerator functionCodeGenerator;
        private TypeResolver typeResolver;
        /// <summary>
        /// This is set while generating the body but is not read anywhere in this class.
        /// </summary>
        private bool returnExecutionPathOutputOnly = false;

        private CodeDomHelpers helpers = new CodeDomHelpers();

        /// <summary>
        /// The resolver is shared with the harness, and the types collected through it later become
        /// helper classes.
        /// </summary>
        public CodeDomFunction(FunctionCodeGenerator functionCodeGenerator, TypeResolver typeResolver)
        {
            this.functionCodeGenerator = functionCodeGenerator;
            this.typeResolver = typeResolver;
        }

        /// <summary>
        /// Builds the function
        /// </summary>
        /// <param name="referencedAssemblies">Referenced assemblies</param>
        /// <returns>The function</returns>
        public CodeMemberMethod Build(out IEnumerable<Assembly> referencedAssemblies)
        {
            // Initialise the code generator
            var codeGenBody = new CodeMemberMethod();

            // Use the main method body
            codeGenBody.Statements.Add(GetMethodBody(out referencedAssemblies));

            // Add the function parameters
            codeGenBody.Parameters.AddRange(GetParameters());

            // If appropriate, set the output
            if (functionCodeGenerator.FunctionData.Output != null)
                codeGenBody.ReturnType = new CodeTypeReference(typeResolver.GetTypeName(functionCodeGenerator.FunctionData.Output));

            // Return the code generator
            return codeGenBody;
        }

        /// <summary>
        /// GenerateCode has to run before the builder's outputs are read; the method body, the flag
        /// and the assembly list are all filled in by it.
        /// </summary>
        private CodeStatement GetMethodBody(out IEnumerable<Assembly> referencedAssemblies)
        {
            // Create the function builder
            var functionBuilder = new FunctionBuilder(functionCodeGenerator.FunctionData, typeResolver, helpers);

            // Perform the code generation
            functionCodeGenerator.GenerateCode(functionBuilder);

            // Save the execution path generation behaviour used
            this.returnExecutionPathOutputOnly = functionBuilder.ReturnExecutionPathOutputOnly;

            // Save the assemblies to reference
            referencedAssemblies = functionBuilder.AssembliesToReference;

            // Return the method body as a code snippet
            return new CodeSnippetStatement(functionBuilder.MethodBody);
        }

        /// <summary>
        /// The order is fixed: the sorted property parameters come first, then the optional
        /// execution-path out parameter, then Context, which is always last.
        /// </summary>
        private CodeParameterDeclarationWrapper[] GetParameters()
        {
            // Get the values to be provided as parameters
            var parameters = functionCodeGenerator.FunctionData.Properties.Values.Where(x => x.ValueUsage != ValueUseOption.DesignOnly).Select(prop => new CodeParameterDeclarationWrapper
            {
                // Add a parameter
                Name = helpers.CreateValidIdentifier(prop.Name),
                Type = new CodeTypeReference(typeResolver.GetTypeName(prop.TypeReference)),
                PropertyName = prop.Name,
                PropertyTypeName = typeResolver.GetTypeName(prop.TypeReference),
                PropertyValue = prop.Value
            }).OrderBy(x => x.Name).ToList();

            // If the function has execution paths, add a parameter to return them.
            if (functionCodeGenerator.FunctionData.ExecutionPaths.Count > 0)
                parameters.Add(new CodeParameterDeclarationWrapper { Name = typeResolver.ExecutionPathOutParamName, Type = new CodeTypeReference(string.Format("IEnumerable<{0}>", typeof(NextResult).FullName)), Direction = FieldDirection.Out });

            // Add the 'Context' parameter
            parameters.Add(new CodeParameterDeclarationWrapper { Name = typeResolver.ContextParamName, Type = new CodeTypeReference(typeof(IFunctionContext)) });

            // If there are no usable properties and no execution paths, Context is the only
            // parameter.
            return parameters.ToArray();
        }
    }
}
