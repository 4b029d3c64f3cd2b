using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents a test harness with a function in it
    /// </summary>
    public class FunctionTestHarness : TestHarness
    {
        /// <summary>
        /// The generator also holds the function data, and it is the generator that BuildMethod
        /// hands to CodeDomFunction.
        /// </summary>
        private FunctionCodeGenerator codeGenerator;
        /// <summary>
        /// Kept only to be checked for null; BuildMethod reads the data through the generator
        /// instead.
        /// </summary>
        private IFunctionData data;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionTestHarness"/> class
        /// </summary>
        /// <param name="functionCodeGenerator">The code generator for the function under test</param>
        /// <param name="functionData">The function data for the function under test</param>
        /// <param name="namespaceName">The namespace of the test type</param>
        /// <param name="typeName">The name of the test type</param>
        /// <param name="methodName">The name of the method containing the function</param>
        public FunctionTestHarness(FunctionCodeGenerator functionCodeGenerator, IFunctionData functionData, string namespaceName, string typeName, string methodName)
            : base(namespaceName, typeName, methodName)
        {
            // Trace.Assert reports the failure but does not throw, so a null argument still leads
            // to a failure later, in BuildMethod.
            Trace.Assert(functionCodeGenerator != null, "FunctionCodeGenerator is null");
            Trace.Assert(functionData != null, "FunctionData is null");
            codeGenerator = functionCodeGenerator;
            data = functionData;
        }

        #region Overrides of TestHarness

        /// <summary>
        /// Builds the method that contains the function to be tested
        /// </summary>
        protected override CodeMemberMethod BuildMethod()
        {
            IEnumerable<Assembly> referencedAssemblies;
            // The shared typeResolver has to be passed in so the types it collects here are
            // available when the helper classes are built afterwards.
            var method = new CodeDomFunction(codeGenerator, typeResolver).Build(out referencedAssemblies);
            method.Name = methodName;
            // Made public static so tests can call it on the compiled type without creating an
            // instance.
            method.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            // A builder may return null for the assembly list; in that case only the standard
            // references are used.
            if (referencedAssemblies != null)
                this.referencedAssemblies.AddAssemblies(referencedAssemblies.ToArray());
            return method;
        }

        #endregion
    }
}
