/*
 * Wraps a domain custom type property and exposes its type reference and default value. Each
 * setter returns early when the value is unchanged and otherwise assigns the domain value inside
 * Controller.Do, so no-op assignments never reach the controller.
 */
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Model
{
	public class CustomTypeProperty : UIItem<Lanmeno.Beltaro.Domain.CustomTypeProperty>
    {
        internal CustomTypeProperty(Lanmeno.Beltaro.Domain.CustomTypeProperty domainItem, UIController controller)
            : base(domainItem, controller)
        { }

        public ITypeReference TypeReference
        {
            get
            {
                return DomainItem.TypeReference;
            }
            set
            {
                if (DomainItem.TypeReference == value)
                    return;

                Controller.Do(() => DomainItem.TypeReference = value);
            }
        }

        public string DefaultValue
        {
            get
            {
                return DomainItem.DefaultValue;
            }
            set
            {
                // String equality compares contents, so setting the same text, or null over null,
                // does nothing.
                if (DomainItem.DefaultValue == value)
                    return;

                Controller.Do(() => DomainItem.DefaultValue = value);
            }
        }
    }
}
