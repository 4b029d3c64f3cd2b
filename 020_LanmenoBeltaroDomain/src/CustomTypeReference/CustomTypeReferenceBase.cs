using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Helpers;
using ITypeProperty = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeProperty;
using ITypeReference = Lanmeno.Beltaro.Interfaces.Plugin.Types.ITypeReference;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
    /// <summary>
    /// Represents a custom type reference.
    /// </summary>
    [Serializable, DataContract]
    public abstract partial class CustomTypeReferenceBase : ICustomTypeReference
    {
        /// <summary>
        /// Gets whether or not this reference has a compiled type.
        /// </summary>
        public bool IsCompiled => false;

        /// <summary>
        /// Gets whether or not this reference is enumerable.
        /// </summary>
        public bool IsEnumerable => false;

        /// <summary>
        /// Get whether or not this reference is generated.
        /// </summary>
        public bool IsGenerated => true;

        /// <summary>
        /// Get whether or not this reference is a resource.
        /// </summary> 
        public bool IsResource => false;

        /// <summary>
        /// Get whether or not this reference is a list.
        /// </summary>
        public bool IsList => false;

        /// <summary>
        /// Internal property used for serialization only. Get/Sets the ID of the custom type.
        /// </summary>
        [DataMember(Name = "Id")]
        internal string Id_UsedForSerializationOnly
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Internal property used for serialization only. Get/Sets the name of the custom type.
        /// </summary>
        [DataMember(Name = "Name")]
        internal string Name_UsedForSerializationOnly
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>
        /// Internal property used for serialization only. Get/Sets the qualified path of the custom type.
        /// </summary>
        [DataMember(Name = "QualifiedPath")]
        internal string QualifiedPath_UsedForSerializationOnly
        {
            get { return QualifiedPath; }
            set { QualifiedPath = value; }
        }

        /// <summary>
        /// Gets the object identifier.
        /// </summary> 
        public abstract string ObjectIdentifier { get; }

        /// <summary>
        /// Gets the enumerable content of the reference.  Only valid when the reference is enumerable.
        /// </summary>
        /// <returns>Type of the content in the enumerable type.</returns>
        public ITypeReference GetEnumerableContentType() => null;

        /// <summary>
        /// Gets the first property of this reference that has the provided name.
        /// </summary>
        /// <param name="name">The name to match on.</param>
        public ITypeProperty GetProperty(string name) => GetProperties().FirstOrDefault(p => p.Name == name);

        /// <summary>
        /// Gets the properties contained by this reference.
        /// </summary>
        public abstract IEnumerable<ITypeProperty> GetProperties();

        /// <summary>
        /// Gets the underlying type of the object.
        /// </summary>
        /// <returns>The underlying type or null if IsCompiled is false</returns>
        public Type GetUnderlyingType() => null;

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object</param>
        /// <returns>
        /// true if the current object is equal to the other parameter; otherwise, false.
        /// </returns>
        public bool Equals(ITypeReference other) => Equals((object)other);

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Each top-level comparison starts with an empty visited list, so recursion state
            // never leaks between calls.
            return obj is ICustomTypeReference reference && AreEqual((ICustomTypeReference)this, reference, new List<string>());
        }

        /// <summary>Returns the hash code for this instance.</summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// Gets whether this reference is a valid reference.
        /// </summary>
        public abstract bool IsValid { get; }

        /// <summary>
        /// Guards against self-referential types. When both sides share an Id already on the
        /// visited path, they are treated as equal, which stops infinite recursion. For example,
        /// type A with a property of type A is compared once, and the second visit returns true.
        /// </summary>
        private bool AreEqual(ICustomTypeReference a, ICustomTypeReference b, List<string> recursiveIds)
        {
            if (a.Id == b.Id)
            {
                if (recursiveIds.Contains(a.Id))
                {
                    return true;
                }
                recursiveIds.Add(a.Id);
            }
            // Validity and qualified path also count, so a valid and an invalid reference with the
            // same Id are unequal.
            return a.Id == b.Id && a.Name == b.Name && a.IsValid == b.IsValid && a.QualifiedPath == b.QualifiedPath
                && AreEqual(a.GetProperties(), b.GetProperties(), recursiveIds);
        }

        /// <summary>
        /// Properties are matched by Id, so their order does not matter. Equal counts plus every
        /// property of a finding a match in b means the sets are equal, provided Ids are unique
        /// within each side.
        /// </summary>
        private bool AreEqual(IEnumerable<ITypeProperty> a, IEnumerable<ITypeProperty> b, List<string> recursiveIds)
        {
            if (a.Count() == b.Count())
            {
                foreach (var ap in a)
                {
                    var bp = b.FirstOrDefault(x => x.Id == ap.Id);
                    // Each property gets a copy of the visited path, so sibling properties of the
                    // same type are still compared fully.
                    if (bp == null || !AreEqual(ap, bp, new List<string>(recursiveIds)))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private bool AreEqual(ITypeProperty a, ITypeProperty b, List<string> recursiveIds)
        {
            var isEqual = a.Id == b.Id && a.Name == b.Name;
            if (isEqual)
            {
                // Enumerables of custom types are compared structurally, but only when their
                // nesting depth matches. For example, a list of lists of A compared with a list of
                // A falls through to the Id and Name check.
                if (CustomTypeReferenceHelpers.TryGetEnumerableCustomTypeReference(a.TypeReference, out ICustomTypeReference enumerableCustomTypeReferenceA, out int depthA)
                    && CustomTypeReferenceHelpers.TryGetEnumerableCustomTypeReference(b.TypeReference, out ICustomTypeReference enumerableCustomTypeReferenceB, out int depthB)
                    && depthA == depthB)
                {
                    return AreEqual(enumerableCustomTypeReferenceA, enumerableCustomTypeReferenceB, recursiveIds);
                }
                else
                {
                    // Otherwise only the Id and Name of the property types are compared. Both null
                    // counts as equal.
                    return a.TypeReference == null && b.TypeReference == null ||
                           a.TypeReference.Id == b.TypeReference.Id && a.TypeReference.Name == b.TypeReference.Name;
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Derives a custom type display name from a qualified path.
        /// </summary>
        protected static string GetFullName(string qualifiedPath) => NamedItemUtilities.GetDisplayQualifiedPath(qualifiedPath);
    }
}
