/*
 * Designer for the clear-list component, with a single required List property. A new function
 * starts with List typed object and no value; a loaded one keeps its stored data. In both cases a
 * ValueChanged handler asks the designer context for the type of the new value and assigns it to
 * the property.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Validation;

namespace Lanmeno.Beltaro.Components.Standard
{
    internal class ClearListDesigner : FunctionDesigner
    {
        public ClearListDesigner(IDesignerContext context)
            : base(context)
        {
            this.Properties.Add(new Property("List", typeof(object), ValueUseOption.Dynamic, null));
            SubscribeToPropertyChange();
            SetPropertyAttributes();
        }

        public ClearListDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SubscribeToPropertyChange();
            SetPropertyAttributes();
        }
        
        private void SetPropertyAttributes()
        {
            Property list = this.Properties["List"];

            list.Description = "Reference to the list that will be cleared.";
            list.Validations.Add(new RequiredValidator());
        }

        private void SubscribeToPropertyChange()
        {
            this.Properties["List"].ValueChanged += List_ValueChanged;
        }

        /// <summary>
        /// The type comes straight from the context with no list check, unlike AddToListDesigner,
        /// which validates the list type first.
        /// </summary>
        private void List_ValueChanged(object sender, System.EventArgs e)
        {
            this.Properties["List"].TypeReference =
                 this.Context.GetTypeReference(this.Properties["List"].Value);
        }
    }
}
