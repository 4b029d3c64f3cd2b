using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Lanmeno.Beltaro.TestRunner.Api.Serialization.Json
{
    /// <summary>
    /// Contract resolver for ignoring certain properties when serializing to JSON.
    /// </summary>
    public class IgnorePropertiesResolver : DefaultContractResolver
    {
        private readonly HashSet<string> propertyNamesToIgnore;

        /// <summary>
        /// Initializes a new instance of the IgnorePropertiesResolver class.
        /// </summary>
        /// <param name="propertyNamesToIgnore">Property names on the JSON-serializable type that should be ignored during serialization.</param>
        public IgnorePropertiesResolver(IEnumerable<string> propertyNamesToIgnore)
        {
            // The names are copied into a set, so later changes to the caller's sequence have no
            // effect, and duplicates collapse.
            this.propertyNamesToIgnore = new HashSet<string>(propertyNamesToIgnore);
        }

        /// <summary>
        /// Overrides the property-creation function so that properties to be ignored are never serialized.
        /// </summary>
        /// <param name="member">The member to create a property for</param>
        /// <param name="memberSerialization">The member serialization mode</param>
        /// <returns>The new property</returns>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            // Matches the JSON property name, which is case-sensitive and may differ from the
            // member name if the member is renamed by an attribute.
            if (this.propertyNamesToIgnore.Contains(property.PropertyName))
            {
                // The property stays in the contract, so deserialization can still populate it;
                // only writing is suppressed.
                property.ShouldSerialize = _ => false;
            }
            return property;
        }
    }
}
