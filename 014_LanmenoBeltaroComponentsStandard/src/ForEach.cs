/*
 * Registers the for-each component and keeps its types current: List takes the list's type and the
 * Loop path outputs the item type. Both come from ForEachShared.GetItemTypes, the same call
 * ForEachDesigner makes, so reference changes and designer edits give the same types.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.Validation;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ForEach : FunctionProvider
    {
        public override string SearchKeywords
        {
            get { return "list iterate loop"; }
        }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new ForEachDesigner(context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new ForEachCodeGenerator(data);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new ForEachDesigner(data, context);
        }

        /// <summary>
        /// Everything else about List and Loop is passed back unchanged, including id, name, value,
        /// visibility, value usage and iteration hint. Only listType and itemType are replaced.
        /// </summary>
        public override IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context)
        {
            var list = data.FindPropertyByName("List");
            var loopExecutionPath = data.FindExecutionPathByKey("Loop");

            ITypeReference listType, itemType;
            ForEachShared.GetItemTypes(list.Value, context, out listType, out itemType);

            return data.UpdateProperty(
                list, list.Id, list.Name, listType, list.Value, list.IsVisible, list.ValueUsage
            ).UpdateExecutionPath(
                loopExecutionPath, loopExecutionPath.Key, loopExecutionPath.Name, itemType, loopExecutionPath.IterationHint
            );
        }
    }
}
