/*
 * Registers the try/catch function with its two designer factories. It supplies no code generator
 * of its own, because CreateCodeGenerator throws NotSupportedException.
 */
using System;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class TryCatch : FunctionProvider, ITryCatchFunction
    {
        public override string SearchKeywords => "exception handle throw finally error";

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new TryCatchDesigner(context);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new TryCatchDesigner(data, context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            // Any caller that requests a generator for this function gets this exception, so the
            // generic generator path cannot be used for it.
            throw new NotSupportedException("Compiler will generate custom code.");
        }
    }
}
