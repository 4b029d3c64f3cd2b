/*
 * Emits code that collects each named condition into a dictionary and passes it to
 * IfElseX.EvaluateConditions, which sets the execution path output. Conditions come from property
 * pairs Name_i and Expression_i, numbered from 0. The same numbering decides which properties are
 * declared as reference properties, so each expression reaches the runtime as a Reference<bool>.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class IfElseCodeGenerator : FunctionCodeGenerator, IReferencePropertyCodeGenerator
    {
        public IfElseCodeGenerator(IFunctionData data) : base(data) { }

        IEnumerable<string> IReferencePropertyCodeGenerator.ReferencePropertyIds => GetReferencePropertyIds();

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            functionBuilder.AddAssemblyReference(typeof(IfElseX));

            functionBuilder.AddCode("var conditions = new Dictionary<string, Lanmeno.Beltaro.Common.SDK.System.Properties.Reference<bool>>();");
			// Stops at the first missing Name_i, so with Name_0, Name_1 and Name_3 only two
			// conditions are added. Names become verbatim string literals used as dictionary keys,
			// so two conditions with the same name make the generated Add throw at runtime.
			for(int i = 0; FunctionData.Properties.ContainsKey(string.Format("Name_{0}", i)); i++)
			{
                functionBuilder.AddCode(string.Format("conditions.Add({0}, {1});", CSharpUtilities.ToVerbatimString(FunctionData.Properties[string.Format("Name_{0}", i)].Value.ToString()), functionBuilder.GetParamName(string.Format("Expression_{0}", i))));
			}

            // The Stop when true and Show else values are read now and written into the call as
            // bool literals.
            functionBuilder.AddCode(
                string.Format("{0} = Lanmeno.Beltaro.Components.Standard.IfElseX.EvaluateConditions(conditions, {1}, {2}, message => {3}.Log(message));",
                    functionBuilder.ExecutionPathOutParamName,
                    CSharpUtilities.BoolAsString(FunctionData.Properties["Stop when true"].GetValue<bool>()),
                    CSharpUtilities.BoolAsString(FunctionData.Properties["Show else"].GetValue<bool>()),
                    functionBuilder.ContextParamName)
            );
        }

	    /// <summary>
	    /// Counts Expression_i rather than Name_i, stopping at the first missing index.
	    /// </summary>
	    private IEnumerable<string> GetReferencePropertyIds()
		{
			for (var i = 0; FunctionData.Properties.ContainsKey(GetExpressionId(i)); i++)
				yield return GetExpressionId(i);
		}

		internal static string GetExpressionId(int nameIndex)
		{
			return string.Format("Expression_{0}", nameIndex);
		}
    }
}
