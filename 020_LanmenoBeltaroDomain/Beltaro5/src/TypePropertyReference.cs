using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a property of a type, such as a key of a JSON value that names a property
    /// of a custom type.
    /// </summary>
    public class TypePropertyReference
    {
        public TypePropertyReference(ITypeProperty property)
        {
            Id = property.Id;
            Name = property.Name;
        }

        public string Id { get; }

        public string Name { get; }

        public override bool Equals(object obj) => obj is TypePropertyReference other && other.Id == Id && other.Name == Name;

        public override int GetHashCode() => (Id + Name).GetHashCode();
    }
}
