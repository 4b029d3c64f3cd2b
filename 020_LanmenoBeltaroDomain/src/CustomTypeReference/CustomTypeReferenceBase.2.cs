using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.CustomTypeReference
{
	/// <summary>
	/// Represents a custom type reference.
	/// </summary>
	[Serializable]
    [DataContract]
    public abstract class CustomTypeReferenceBase : ICustomTypeReference
	{
		/// <summary>
		/// Gets a value indicating whether the custom type is valid.
		/// </summary>
		/// <value><c>true</c> if the custom type is valid, otherwise <c>false</c>.</value>
		/// <remarks>
		/// This is a custom type reference implementation detail, as it is distinct from having valid
		/// properties. {Task,Service,Rule,...} contract custom types are 'valid' for this purpose, even if
		/// they do not have any properties.
		/// </remarks>
		public abstract bool IsValid { get; }

		/// <summary>
		/// Gets an identifier for this object, to ensure that the correct update model is used.
		/// </summary>
		/// <value>The object identifier.</value>
		public abstract string ObjectIdentifier { get; }

		/// <summary>
		/// Identifies the type.
		/// </summary>
		/// <value>The type identifier.</value>
		public string Id { get; protected set; }

		/// <summary>
		/// The name of the type.
		/// </summary>
		/// <value>The type name.</value>
		public string Name { get; protected set; }

		/// <summary>
		/// The qualified path of the type.
		/// </summary>
		public string QualifiedPath { get; protected set; }

		/// <summary>
		/// Indicates whether this type reference is 'compiled' (has been turned into a Beltaro type).
		/// </summary>
		/// <value>Always <c>false</c>.</value>
		public bool IsCompiled => false;

		/// <summary>
		/// Indicates whether this type reference is enumerable.
		/// </summary>
		/// <value>Always <c>false</c>.</value>
		public bool IsEnumerable => false;

		/// <summary>
		/// Indicates whether this type was defined in Beltaro.
		/// </summary>
		/// <value>Always <c>true</c>.</value>
		public bool IsGenerated => true;

		/// <summary>
		/// Indicates whether this type is a reference to a Beltaro resource.
		/// </summary>
		/// <value>Always <c>false</c>.</value>
		public bool IsResource => false;

		/// <summary>
		/// Indicates whether this type is a list.
		/// </summary>
		/// <value>Always <c>false</c>.</value>
		public bool IsList => false;

		/// <summary>
		/// Indicates whether this type is generic.
		/// </summary>
		/// <value>Always <c>false</c>.</value>
		public bool IsGenericType => false;

		[DataMember(Name = "Id")]
		internal string Id_UsedForSerializationOnly
        {
            get => Id;
            set => Id = value;
        }

        [DataMember(Name = "Name")]
        internal string Name_UsedForSerializationOnly
        {
            get => Name;
            set => Name = value;
        }

        [DataMember(Name = "QualifiedPath")]
        internal string QualifiedPath_UsedForSerializationOnly
        {
            get => QualifiedPath;
            set => QualifiedPath = value;
        }

        /// <summary>
        /// Not valid for non-enumerable types.
        /// </summary>
        public ITypeReference GetEnumerableContentType()
        {
            return null;
        }

        /// <summary>
        /// Not valid for non-generic types.
        /// </summary>
        public ITypeReference GetGenericTypeDefinition()
        {
            return null;
        }

        /// <summary>
        /// Not valid for non-generic types.
        /// </summary>
        public ITypeReference GetGenericArgument()
        {
            return null;
        }

        /// <summary>
        /// Not valid for non-generic types.
        /// </summary>
        public ITypeReference MakeGeneric(ITypeReference typeArgument)
        {
            return null;
        }

        public ITypeProperty GetProperty(string name)
        {
            return GetProperties().FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// Always returns <c>null</c>.
        /// </summary>
        public Type GetUnderlyingType()
        {
            return null;
        }

        public abstract IEnumerable<ITypeProperty> GetProperties();

		/// <summary>
		/// Compares the current type reference with another of the same type.
		/// </summary>
		/// <remarks>See <see href="https://docs.microsoft.com/en-us/dotnet/api/system.iequatable-1.equals#remarks">IEquatable&lt;T&gt;.Equals() documentation</see> for more information.</remarks>
		/// <param name="other">An reference of the same type to compare with this object.</param>
		/// <returns><c>true</c> if the current reference is equal to the <paramref name="other" /> parameter, otherwise <c>false</c>.</returns>
		public bool Equals(ITypeReference other)
        {
            return Equals((object)other);
        }

		/// <summary>
		/// Determines whether the specified <see cref="Object" /> is equal to this instance.
		/// </summary>
		/// <param name="obj">The object to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		/// <remarks>See <see href="https://docs.microsoft.com/en-us/dotnet/api/system.object.equals#remarks">Object.Equals() documentation</see> for more information.</remarks>
		public override bool Equals(object obj)
        {
            // Equality is structural: id, name, validity, path and properties are compared
            // recursively. Any ICustomTypeReference implementation can compare equal, not just
            // this class.
            return obj is ICustomTypeReference other && AreEqual(this, other, new List<string>());
        }

        /// <summary>
        /// Hash codes are derived from the id and name, which equal instances always share.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked { return ((Id?.GetHashCode() ?? 0) * 397) ^ (Name?.GetHashCode() ?? 0); }
        }

		private bool AreEqual(ICustomTypeReference a, ICustomTypeReference b, List<string> recursiveIds)
		{
			// The visited-id list stops self-referencing types from recursing forever. Once an id
			// is seen again on the same path, it is assumed equal.
			if (a.Id == b.Id)
			{
				if (recursiveIds.Contains(a.Id))
					return true;
				else
					recursiveIds.Add(a.Id);
			}
			return a.Id == b.Id
				&& a.Name == b.Name
				&& a.IsValid == b.IsValid
				&& a.QualifiedPath == b.QualifiedPath
				&& AreEqual(a.GetProperties(), b.GetProperties(), recursiveIds);
		}

        private bool AreEqual(IEnumerable<ITypeProperty> a, IEnumerable<ITypeProperty> b, List<string> recursiveIds)
        {
            // Properties are matched by id, not position, so order does not matter. Equal counts
            // plus every property of a finding a match in b decides equality.
            if (a.Count() == b.Count())
            {
                foreach (var ap in a)
                {
                    var bp = b.FirstOrDefault(x => x.Id == ap.Id);
                    // Each property gets its own copy of the visited list. Ids seen in one
                    // sibling's branch then do not short-circuit another sibling's comparison.
                    if (bp == null || !AreEqual(ap, bp, new List<string>(recursiveIds)))
                        return false;
                }
                return true;
            }
            return false;
        }

        private bool AreEqual(ITypeProperty a, ITypeProperty b, List<string> recursiveIds)
        {
			var result = a.Id == b.Id && a.Name == b.Name;
			// When both sides wrap custom types at the same list depth, the comparison recurses
			// into those types. Otherwise only the property type's id and name are compared.
			if (result)
                if (a.TypeReference.TryGetEnumerableCustomTypeReference(out var aCTR, out var aDepth)
                    && b.TypeReference.TryGetEnumerableCustomTypeReference(out var bCTR, out var bDepth)
                    && aDepth == bDepth)
                    return AreEqual(aCTR, bCTR, recursiveIds);
                else
                    return (a.TypeReference == null && b.TypeReference == null) || (a.TypeReference != null && b.TypeReference != null && a.TypeReference.Id == b.TypeReference.Id && a.TypeReference.Name == b.TypeReference.Name);
            return result;
        }

        protected static string GetFullName(string qualifiedPath)
        {
            return NamedItemUtilities.GetDisplayQualifiedPath(qualifiedPath, ".");
		}
    }
}
