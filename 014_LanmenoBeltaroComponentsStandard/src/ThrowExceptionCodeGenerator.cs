/*
 * Emits three generated statements: log the message through the context, build a System.Exception
 * from the Message parameter, and throw it. The log entry is written before the throw leaves the
 * generated code.
 */
using System;
using System.Text;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ThrowExceptionCodeGenerator : FunctionCodeGenerator
    {
        public ThrowExceptionCodeGenerator(IFunctionData data)
            : base(data)
        {
        }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            StringBuilder code = new StringBuilder();

            code.AppendLine(string.Format("{0}.Log(\"Throwing exception: \"+ {1});", functionBuilder.ContextParamName, functionBuilder.GetParamName("Message")));
            // The same Message parameter name is used in both lines, so the log entry and the
            // exception carry the same text.
            code.AppendLine(string.Format("var exception = new Exception({0});", functionBuilder.GetParamName("Message")));
            code.AppendLine("throw exception;");

            functionBuilder.AddCode(code.ToString());
        }
    }
}
