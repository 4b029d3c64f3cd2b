/*
 * Registers the if-else component, handing out IfElseDesigner for new or stored function data and
 * IfElseCodeGenerator for code output. Its search keywords cover conditions and decisions.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class IfElse : FunctionProvider
    {
        public override string SearchKeywords { get { return "optional execution conditions decision"; } }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
		{
		    return new IfElseDesigner(context);
		}

		public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
		{
		    return new IfElseCodeGenerator(data);
		}

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new IfElseDesigner(data, context);
        }
    }
}
