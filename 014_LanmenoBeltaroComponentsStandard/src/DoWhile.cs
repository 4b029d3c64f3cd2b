/*
 * Registers the do-while loop component, supplying DoWhileDesigner for new or stored function data
 * and DoWhileCodeGenerator for code output. Its search keywords let it be found under loop and
 * condition.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class DoWhile : FunctionProvider
    {
        public override string SearchKeywords { get { return "loop condition"; } }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new DoWhileDesigner(context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new DoWhileCodeGenerator(data);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new DoWhileDesigner(data, context);
        }
    }
}
