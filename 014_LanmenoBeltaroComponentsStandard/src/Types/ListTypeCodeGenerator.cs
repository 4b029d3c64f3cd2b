/*
 * Emits the body of a list-creating function. It constructs an empty instance of the output type,
 * copies in the Value parameter when the design-time Value is set, and returns the list.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard.Types
{
    public class ListTypeCodeGenerator : FunctionCodeGenerator
    {
        public ListTypeCodeGenerator(IFunctionData data)
            : base(data)
        { }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
		    functionBuilder.AddCode($"var result = new {functionBuilder.GetTypeName(FunctionData.Output)}();");
            var value = FunctionData.Properties["Value"].Value;

            // Assign the default value.
            if (value != null)
            {
                // A null Value, or a string Value that is whitespace only, emits no assignment and
                // leaves the list empty.
                if (value is string && string.IsNullOrWhiteSpace(value as string))
                {
                    ////Don't assign.
                }
                else
                {
					// The doubled braces become literal braces in the generated lambda, and that
					// lambda lets Assign replace result with a new value.
					functionBuilder.AddCode($"Lanmeno.Beltaro.Runtime.SDK.Assignment.Assign(result, (val)=>{{ result = val; }}, {functionBuilder.GetParamName("Value")});");
				}
            }

            functionBuilder.AddCode("return result;");
        }
    }
}
