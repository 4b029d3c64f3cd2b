/*
 * Emits two statements: a log line reporting how many items the list holds, then a call to Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    internal class ClearListCodeGenerator : FunctionCodeGenerator
    {
        public ClearListCodeGenerator(IFunctionData data) : base(data) { }

        public override void GenerateCode(IFunctionBuilder functionBuilder)
        {
            // The log is emitted before Clear, so the count reflects the items about to be
            // removed. Both statements refer to the identifier List directly.
            functionBuilder.AddCode(string.Format(@"{0}.Log(""List has been cleared. (""+List.Count()+"" items deleted)"");", functionBuilder.ContextParamName));

            functionBuilder.AddCode(
            @"List.Clear();"
            );       
        }
    }
}
