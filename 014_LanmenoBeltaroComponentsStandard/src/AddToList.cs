/*
 * Registers the add-to-list component, supplying a designer and a code generator for the same
 * function data. It also keeps the List and Value property types in step when references change.
 * Both CreateDesigner overloads build AddToListDesigner: one for a new function, one for stored
 * data. ReferencesChanged resolves types through AddToListShared, the same helper the designer
 * uses, and falls back to the same object and string types.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Validation;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class AddToList : FunctionProvider
    {
        public override string SearchKeywords
        {
            get { return "list"; }
        }

        public override FunctionDesigner CreateDesigner(IDesignerContext context)
        {
            return new AddToListDesigner(context);
        }

        public override FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context)
        {
            return new AddToListDesigner(data, context);
        }

        public override FunctionCodeGenerator CreateCodeGenerator(IFunctionData data)
        {
            return new AddToListCodeGenerator(data);
        }

        /// <summary>
        /// Recomputes both property types from the current List value, keeping each stored value
        /// and changing only its type. If List is not a valid list type, List falls back to object
        /// and Value to string. The two UpdateProperty calls are chained, so the Value update
        /// applies to the data returned by the List update.
        /// </summary>
        public override IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context)
        {
            IPropertyData listProperty = data.Properties["List"];
            IPropertyData valueProperty = data.Properties["Value"];

            ITypeReference listType, elementType;
            if (AddToListShared.IsValidListType(listProperty.Value, context, out listType))
                elementType = AddToListShared.GetElementType(listType);
            else {
                listType = TypeReference.Create(typeof(object));
                elementType = TypeReference.Create(typeof(string));
            }

            return data.UpdateProperty(
                listProperty, "List", "List", listType, listProperty.Value
            ).UpdateProperty(
                valueProperty, "Value", "Value", elementType, valueProperty.Value
            );
        }
    }
}
