/*
 * Emits generated code that logs a value change through the context and then stores Source into
 * Target's Value. Target is the only id this generator reports as a reference property.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
	internal class SetValueCodeGenerator : FunctionCodeGenerator, IReferencePropertyCodeGenerator
	{
		private static readonly string[] referencePropertyIds = new[] {"Target"};
		IEnumerable<string> IReferencePropertyCodeGenerator.ReferencePropertyIds => referencePropertyIds;

		public SetValueCodeGenerator(IFunctionData data) : base(data) { }

		public override void GenerateCode(IFunctionBuilder functionBuilder)
		{
            // Placeholder {0} is Target, {1} is Source and {2} is the context parameter. The log
            // line reads Target.Value before the assignment, so it shows the old value beside the
            // new one.
            functionBuilder.AddCode(string.Format(@"
				{2}.Log(""Value changed from "" + Lanmeno.Beltaro.Common.Sdk.Logging.LogExtensions.DisplayValue({0}.Value) + "" to "" + Lanmeno.Beltaro.Common.Sdk.Logging.LogExtensions.DisplayValue({1}));
				{0}.Value = {1};", functionBuilder.GetParamName("Target"), functionBuilder.GetParamName("Source"), functionBuilder.ContextParamName));
		}
	}
}
