/*
 * Emits a function body that logs its "Value" parameter through the context parameter's Log call
 * and then returns that parameter unchanged.
 */
using System;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    class BasicTypeCodeGenerator : IFunctionCodeGenerator
    {
        public void GenerateCode(IFunctionBuilder builder)
        {
            string param = builder.GetParamName("Value");
            // With a context named ctx and a parameter named v, this emits ctx.Log("{0}", v);
            // before the return line.
            builder.AddCode(builder.ContextParamName + ".Log(\"{0}\", " + param + ");");
            builder.AddCode(String.Concat("return ", param, ";"));
        }
    }
}
