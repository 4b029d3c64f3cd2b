/*
 * Designs the list-typed variable function. Type holds the element type, Value holds a default of
 * the matching list type, and Output is the list type itself. A new function checks the type
 * reference and builds these properties. Both constructors subscribe to Type changes, which
 * rebuild Output and retype Value so the three stay in step.
 */
using System;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Components.Standard.Types
{
    public class ListTypeDesigner : FunctionDesigner
    {
        public ListTypeDesigner(IDesignerContext context, ITypeReference typeReference)
            : base(context)
        {
            // A null or non-list reference throws, so GetEnumerableContentType below only ever
            // runs on a list type.
            if ((typeReference == null) || !typeReference.IsList)
            {
                throw new Exception("TypeReference must be a list type.");
            }

            // Version is set here only for new functions.
            Version = ListTypeFunctionUpdater.Instance.CurrentVersion;

            Properties.Add(new Property("Type", typeof(ITypeReference), ValueUseOption.StaticOnly, typeReference.GetEnumerableContentType()));
            // Type is added first, so GetValueTypeReference can read it and return a list of the
            // element type.
            Properties.Add(new Property("Value", GetValueTypeReference(), ValueUseOption.Dynamic, null));

            Output = typeReference;

            SetPropertyAttributes();
            SubscribeToTypePropertyChange();
        }

        public ListTypeDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
			SubscribeToTypePropertyChange();
		}

        private void SetPropertyAttributes()
        {
            Properties["Type"].Description = "The list element type.";
            Properties["Value"].Description = "The default value for the variable. This value can contain either json or xml.";
        }

        private void SubscribeToTypePropertyChange()
        {
            Properties["Type"].ValueChanged += TypeHolderOnValueChanged;
        }

        private void TypeHolderOnValueChanged(object sender, EventArgs eventArgs)
        {
           	// A Type value that is not a type reference leaves Output null.
           	Output = Properties["Type"].Value is ITypeReference ? TypeReference.CreateList(Properties["Type"].Value as ITypeReference) : null;
            Properties["Value"].TypeReference = GetValueTypeReference();
        }

        private ITypeReference GetValueTypeReference()
        {
		    if (Properties.ContainsName("Type"))
		    {
			    var typeProperty = Properties.GetItemByName("Type");
			    if (typeProperty.Value is ITypeReference)
			    {
				    return TypeReference.CreateList(typeProperty.Value as ITypeReference);
			    }
		    }
		    // Fallback when Type is missing or does not hold a type reference.
		    return TypeReference.Create(typeof(object));
		}
    }
}
