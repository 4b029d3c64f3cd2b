using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to data in scope, or to one of its properties.
    /// </summary>
    public class DataItem : IReference
    {
        public DataItem(string id, string name, ITypeReference type, AccessType access, string propertyName = null)
        {
            Id = id;
            Name = name;
            Type = type;
            Access = access;
            PropertyName = propertyName;
        }

        public string Id { get; }

        public string Name { get; }

        public string PropertyName { get; }

        public ITypeReference Type { get; }

        public AccessType Access { get; }

        public IEnumerable<IReference> GetProperties()
        {
            return Type?.GetProperties().Select(p => new DataItem(Id, Name + "." + p.Name, p.TypeReference, p.Access, p.Name)) ?? Enumerable.Empty<IReference>();
        }

        public override bool Equals(object obj) => obj is DataItem other && other.Id == Id && other.Name == Name;

        public override int GetHashCode() => (Id + Name).GetHashCode();
    }
}
