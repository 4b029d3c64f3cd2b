/*
 * Supplies the throw-exception function to the plugin host. It has two designer factories, one for
 * a new function and one for saved function data, plus the code generator that emits the throw.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ThrowException : FunctionProvider
    {
        /// <summary>
        /// Extra search terms that let this function be found by the words in the returned string.
        /// </summary>
        public override string SearchKeywords
        {
            get
            {
                return "break error";
            }
        }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new ThrowExceptionDesigner(context);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new ThrowExceptionDesigner(data, context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new ThrowExceptionCodeGenerator(data);
        }
    }
}
