/*
 * Lets the UI change a custom type property's type, routing each real change through the
 * controller.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Model
{    
    public class CustomTypeProperty : UIItem<Domain.CustomTypeProperty>
    {
        internal CustomTypeProperty(Domain.CustomTypeProperty domainItem, UIController controller)
            : base(domainItem, controller)
        {
        }

        public ITypeReference TypeReference
        {
            get
            {
                return DomainItem.TypeReference;
            }
            set
            {
                // A value equal to the current one returns early, so no Controller.Do call is
                // made.
                if (DomainItem.TypeReference.Equals(value))
                {
                    return;
                }
                Controller.Do(() => DomainItem.TypeReference = value);
            }
        }
    }
}
