using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a custom type of the solution. It is stored by the custom type's id and
    /// name; its properties are those of the custom type it was made from.
    /// </summary>
    [Serializable]
    public class CustomTypeReference : TypeReference, ISerializable
    {
        [NonSerialized]
        private readonly CustomType customType;
        private readonly string name;

        public CustomTypeReference(CustomType customType)
        {
            this.customType = customType ?? throw new ArgumentNullException(nameof(customType));
            Id = customType.Id;
            name = customType.Name;
        }

        protected CustomTypeReference(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            name = info.GetString("name");
        }

        public override string Name => customType?.Name ?? name;

        public override bool IsGenerated => true;

        public override IEnumerable<ITypeProperty> GetProperties()
        {
            return customType?.Properties.Select(p => (ITypeProperty)new TypeProperty(p.Name, p.TypeReference)).ToList() ?? Enumerable.Empty<ITypeProperty>();
        }

        public override ITypeProperty GetProperty(string name)
        {
            return GetProperties().FirstOrDefault(p => p.Name == name);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("name", Name);
        }

        protected override bool AreEqual(ITypeReference reference)
        {
            return reference is CustomTypeReference other && other.Id == Id;
        }
    }
}
