using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;
using Lanmeno.Beltaro.Common.SDK.Logging;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Code DOM builder for most functions
    /// </summary>
    internal class FunctionGenerator : FunctionBaseGenerator
    {
        /// <summary>
        /// Constructor that prepares the Code DOM builder
        /// </summary>
        /// <param name="functionData">Function data</param>
        /// <param name="typeResolver">Type resolver instance</param>
        /// <param name="processName">Name of process containing the function</param>
        internal FunctionGenerator(Function functionData, TypeResolver typeResolver, string processName)
            : base(functionData, typeResolver, processName)
        {
            // The method is built eagerly, so Method and ReferencedAssemblies are set as soon as
            // construction ends.
            Build();
        }

        /// <summary>
        /// Builds the method for this function
        /// </summary>
        private void Build()
        {
            // Set type resolver instance to use callback for getting type references from values
            TypeResolver.GetTypeReferenceCallback = GetTypeReference;

            // The callback is shared state on the TypeResolver, and the finally block clears it
            // even if building throws, so it cannot leak into other generators.
            try
            {
                // Build the function using Code DOM function builder object
                var codeDomFunction = new CodeDomFunction(FunctionData.CreateCodeGenerator(), TypeResolver);
                // A null assembly list becomes an empty array, so ReferencedAssemblies is never
                // null.
                IEnumerable<Assembly> returnAssemblies;
                Method = codeDomFunction.Build(out returnAssemblies);
                Method.Name = FunctionData.MethodName();
                ReferencedAssemblies = returnAssemblies ?? new Assembly[0];

                // Change the types of pass-as-ref parameters to a Reference
                ChangeTypesOfPassAsReferenceParameters(Method.Parameters.Cast<CodeParameterDeclarationWrapper>());

                // Added after the parameter types are changed, so it wraps the finished body.
                AddBeltaroExceptionRethrow();
            }
            finally
            {
                // Release callback for getting type reference
                TypeResolver.GetTypeReferenceCallback = null;
            }
        }

        /// <summary>
        /// Changes the type of parameters marked as Pass as Reference to a Reference type
        /// </summary>
        /// <param name="wrappers">The parameters to update</param>
        private void ChangeTypesOfPassAsReferenceParameters(IEnumerable<CodeParameterDeclarationWrapper> wrappers)
        {
            // Each pass-by-reference property must have a parameter with the same PropertyName; if
            // none exists, First throws.
            foreach (var prop in FunctionData.Data.Properties.Where(x => x.PassAsReference))
            {
                // The cast on the caller side assumes every parameter that Build produced is a
                // CodeParameterDeclarationWrapper.
                var param = wrappers.First(x => x.PropertyName == prop.Name);

                // The original type name is saved before it is overwritten, so that it can be
                // recovered later.
                param.SetPassAsReference(true);
                param.SetPassAsReferenceOriginalTypeName(param.PropertyTypeName);

                // Update the top-level type only
                param.Type = new CodeTypeReference(
                    $"Lanmeno.Beltaro.Common.SDK.System.Properties.Reference<{CodeDomHelpers.Instance.ConvertTypeNameToCodeExpression(param.PropertyTypeName)}>");

                // PropertyTypeName is kept in line with the new wrapped type; for example, a
                // parameter of type Int32 becomes Reference<Int32>.
                param.PropertyTypeName = CodeDomHelpers.Instance.CodeExpressionToLiteral(new CodeTypeReferenceExpression(param.Type));
            }
        }

        /// <summary>
        /// Gets a type reference for the specified value. This callback allows the type resolver instance to be used
        /// to resolve types of generic expressions
        /// </summary>
        /// <param name="value">The value to get the type for</param>
        /// <returns>The type reference</returns>
        private ITypeReference GetTypeReference(object value)
        {
            // Only C# expressions have a resolvable result type; for any other value this returns
            // null.
            if (value is CSharpExpression)
            {
                // The scope data is fetched lazily, and only when the expression needs it.
                return (value as CSharpExpression).GetResultType(() => FunctionData.GetDataInScope(false));
            }

            return null;
        }
    }
}
