/*
 * Designer for the add-to-list component: it declares List and Value, validates List, and retypes
 * Value to the list's element type whenever List changes. A new function starts with List as an
 * unset object and Value as an empty string. A loaded function keeps its stored properties and has
 * its types recomputed at once. Type resolution goes through AddToListShared, the helper the
 * provider's ReferencesChanged also uses.
 */
using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Plugin.Common.Validation;
using Lanmeno.Beltaro.Common.SDK.System.Properties;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common.Validation.Custom;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard
{
    internal class AddToListDesigner : FunctionDesigner, ICustomValidation
    {
        public AddToListDesigner(IDesignerContext context)
            : base(context)
        {
            // object and string are the placeholder types until List resolves to a valid list
            // type. UpdatePropertyTypeReferences restores them whenever it does not.
            this.Properties.Add(new Property("List", typeof(object), ValueUseOption.Dynamic, null));
            this.Properties.Add(new Property("Value", typeof(string), ValueUseOption.Dynamic, string.Empty));

            SetPropertyAttributes();
        }

        public AddToListDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
            UpdatePropertyTypeReferences();
        }

        /// <summary>
        /// An unset List returns early, because the RequiredValidator added in
        /// SetPropertyAttributes reports that case. A set value that is not a valid list type
        /// yields only a warning.
        /// </summary>
        public void Validate(CustomValidationResults validations, ValidateDynamicValue validationMethod)
        {
            if (this.Properties["List"].Value == null)
                return;

            ITypeReference listReference;
            if (!IsValidListType(out listReference))
                validations.AddValidationResult("List", "Value must be a list type.", CustomValidationType.Warning);
        }

        /// <summary>
        /// Runs in both constructors, after the properties exist. The ValueChanged subscription is
        /// what keeps Value's type tied to List after construction.
        /// </summary>
        private void SetPropertyAttributes()
        {
            Property list = this.Properties["List"];
            list.Validations.Add(new RequiredValidator());
            list.ValueChanged += List_ValueChanged;
            list.Description = "The list to add to.";

            this.Properties["Value"].Description = "The values you want to add to the list.";
        }

        void List_ValueChanged(object sender, EventArgs e)
        {
            UpdatePropertyTypeReferences();
        }

        /// <summary>
        /// Gives Value the list's element type when List is a valid list type. Otherwise it resets
        /// the pair to object and string, as AddToList.ReferencesChanged does.
        /// </summary>
        private void UpdatePropertyTypeReferences()
        {
            ITypeReference listReference;

            if (IsValidListType(out listReference))
            {
                this.Properties["List"].TypeReference = listReference;
                this.Properties["Value"].TypeReference = AddToListShared.GetElementType(listReference);
            }
            else 
            {
                this.Properties["List"].TypeReference = TypeReference.Create(typeof(object));
                this.Properties["Value"].TypeReference = TypeReference.Create(typeof(string));
            }
                
        }

        private bool IsValidListType(out ITypeReference listReference)
        {
            return AddToListShared.IsValidListType(this.Properties["List"].Value,
                this.Context, out listReference);
        }
    }
}
