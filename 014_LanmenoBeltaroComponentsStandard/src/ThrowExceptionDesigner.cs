/*
 * Declares the single Message property of the throw function and sets its description. A new
 * function creates the property with an empty default, while the data-based constructor only sets
 * the description, so the property must already exist.
 */
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Components.Standard
{
    public class ThrowExceptionDesigner : FunctionDesigner
    {
        public ThrowExceptionDesigner(IDesignerContext context)
            : base(context)
        {
            Property messageProperty = new Property("Message", typeof(string), ValueUseOption.Dynamic, string.Empty);
            Properties.Add(messageProperty);

            SetPropertyAttributes();
        }

        public ThrowExceptionDesigner(IFunctionData data, IDesignerContext context)
            : base(data, context)
        {
            SetPropertyAttributes();
        }
        
        private void SetPropertyAttributes()
        {
            Properties["Message"].Description = "The message text of the exception.";
        }
    }
}
