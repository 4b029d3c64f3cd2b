/*
 * Emits one statement that assigns the execution path output to the sequence returned by
 * DoWhileX.EvaluateCondition. The call receives the Condition parameter, the Test mode and a
 * logger bound to the context.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;

namespace Lanmeno.Beltaro.Components.Standard
{
    internal partial class DoWhileCodeGenerator : FunctionCodeGenerator, IReferencePropertyCodeGenerator
    {
        /// <summary>
        /// Condition is declared as a reference property. Its parameter is handed to
        /// EvaluateCondition, which takes a Reference&lt;bool&gt; and reads Value before each pass.
        /// </summary>
        private static readonly string[] referencePropertyIds = { "Condition" };
        IEnumerable<string> IReferencePropertyCodeGenerator.ReferencePropertyIds => referencePropertyIds;

        public DoWhileCodeGenerator(IFunctionData data) : base(data) { }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            // Adds the assembly that holds DoWhileX, so the emitted call to it can resolve.
            functionBuilder.AddAssemblyReference(typeof(DoWhileX));

            // EnumAsString turns the stored Test enum value into source text, so the mode is fixed
            // at generation time.
            functionBuilder.AddCode(
            string.Format("{0} = Lanmeno.Beltaro.Components.Standard.DoWhileX.EvaluateCondition({1}, {2}, message => {3}.Log(message));",
                functionBuilder.ExecutionPathOutParamName,
                functionBuilder.GetParamName("Condition"),
                FunctionData.Properties["Test"].Value.EnumAsString(),
                functionBuilder.ContextParamName)
            );
        }
    }
}
