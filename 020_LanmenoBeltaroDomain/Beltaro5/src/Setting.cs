using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A solution setting. Its default value is the one the solution file holds; the value in
    /// force is the default unless another one is set (as a server does for its deployment).
    /// </summary>
    public class Setting : DomainItem
    {
        private string value;

        public Setting(string name, ITypeReference typeReference, string defaultValue, bool secret, string id = null)
            : base(name, id)
        {
            TypeReference = typeReference;
            DefaultValue = defaultValue;
            Secret = secret;
        }

        public ITypeReference TypeReference { get; set; }

        public string DefaultValue { get; set; }

        public string Value
        {
            get => value ?? DefaultValue;
            set => this.value = value;
        }

        public bool Secret { get; set; }

        /// <summary>
        /// The default value converted to the setting's type.
        /// </summary>
        public object GetResolvedDefaultValue()
        {
            var type = TypeReference?.GetUnderlyingType();
            return type == null ? DefaultValue : type.ConvertValue(Name, DefaultValue);
        }
    }
}
