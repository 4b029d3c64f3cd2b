using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A reference to a property of a type, such as a key of a JSON value that names a property
    /// of a custom type. Two references are equal when both the property ID and name match, so a
    /// renamed property gives a different reference.
    /// </summary>
    public class TypePropertyReference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TypePropertyReference" /> class.
        /// </summary>
        /// <param name="property">The type property referred to.</param>
        public TypePropertyReference(ITypeProperty property)
        {
            Id = property.Id;
            Name = property.Name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypePropertyReference" /> class.
        /// </summary>
        /// <param name="property">The custom type property referred to.</param>
        public TypePropertyReference(CustomTypeProperty property)
        {
            Id = property.Id;
            Name = property.Name;
        }

        /// <summary>
        /// The ID of the property.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// The name of the property.
        /// </summary>
        public string Name { get; }

        public override bool Equals(object obj)
        {
            return obj is TypePropertyReference other && other.Id == Id && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (Id?.GetHashCode() ?? 0) ^ (Name?.GetHashCode() ?? 0);
        }
    }
}
