/*
 * Emits the runtime statement for the add-to-list component: it logs the value being added, throws
 * if the list is null, then calls Add on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class AddToListCodeGenerator : FunctionCodeGenerator
    {
        public AddToListCodeGenerator(IFunctionData data) : base(data) { }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            // The name for the error text goes through ToVerbatimString, so it is embedded as a
            // string literal rather than as code.
            functionBuilder.AddCode(
            string.Format(@"{0}.Log(""Adding "" + Lanmeno.Beltaro.Common.Sdk.Logging.LogExtensions.DisplayValue({1}) + "" to the list"");

				if({2} == null)
					throw new Exception(""Cannot add to list "" + {3} + "" as it is null."");

				{2}.Add({1});",
				functionBuilder.ContextParamName,
				functionBuilder.GetParamName("Value"),
				functionBuilder.GetParamName("List"),
				CSharpUtilities.ToVerbatimString(GetReferenceName(FunctionData.Properties["List"].Value)))
            );
        }

        /// <summary>
        /// For a simple expression with references, returns the name of the last property on the
        /// first reference's path, or the reference's own name when that path is empty. Any other
        /// value gives "Data". For example, a reference named Customer with path Orders gives
        /// Orders.
        /// </summary>
        private static string GetReferenceName(object value)
        {
            var expr = value as CSharpExpression;
            if (expr != null && expr.IsSimpleExpression && expr.HasReferences)
            {
                var reference = expr.References.First();
                var propertyName = reference.PropertyPath.LastOrDefault()?.Name;
                return string.IsNullOrEmpty(propertyName) ? reference.Name : propertyName;
            }
            return "Data";
        }
    }
}
