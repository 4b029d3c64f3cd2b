using System;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    public class CustomTypeProperty : DomainItem
    {
        public CustomTypeProperty(string name, ITypeReference typeReference, string defaultValue = null, string id = null)
            : base(name, id)
        {
            TypeReference = typeReference ?? throw new ArgumentNullException(nameof(typeReference));
            DefaultValue = defaultValue;
        }

        public ITypeReference TypeReference { get; set; }

        public string DefaultValue { get; set; }
    }
}
