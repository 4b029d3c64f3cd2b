/*
 * Emits a statement that sets the execution path output to a single NextResult for Loop. Its value
 * is the list projected through Select, which logs each item and passes it through unchanged.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ForEachCodeGenerator : FunctionCodeGenerator
    {
        public ForEachCodeGenerator(IFunctionData data)
            : base(data)
        {
        }

        /// <summary>
        /// Select is lazy, so each item is logged only when the loop pulls it. The doubled braces
        /// are literal braces in string.Format.
        /// </summary>
        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            functionBuilder.AddCode(
            string.Format(@"{0} = new NextResult[] {{ 
				new NextResult(""{1}"", {2}.Select(x => {{ 
					string valueString = Lanmeno.Beltaro.Common.Sdk.Logging.LogExtensions.DisplayValue(x); 
					{3}.Log(""Next item: "" + valueString); 
					return x; }}))
				}}; ",
                functionBuilder.ExecutionPathOutParamName,
                functionBuilder.GetParamName("Loop"),
                functionBuilder.GetParamName("List"),
                functionBuilder.ContextParamName)
            );
        }
    }
}
