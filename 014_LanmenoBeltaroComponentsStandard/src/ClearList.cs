/*
 * Registers the clear-list component, handing out ClearListDesigner for new or stored function
 * data and ClearListCodeGenerator for code output. No ReferencesChanged override is given here, so
 * only the designer updates the List type.
 */
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ClearList : FunctionProvider
    {
        public override string SearchKeywords
        {
            get { return "list"; }
        }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new ClearListDesigner(context);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new ClearListDesigner(data, context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new ClearListCodeGenerator(data);
        }
    }
}
