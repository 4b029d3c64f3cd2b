using System;
using System.Linq;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.Runtime.Serialization;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Base implementation of a reference to a system entity or variable in a form view that can be used in expressions and as arguments to a component in a flow.
    /// </summary>
    public abstract class ReferenceBase : IReference, IReferenceExpressionData, ISerializable
    {
        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="id">The ID of the reference.</param>
        /// <param name="name">The name of the reference.</param>
        /// <param name="type">The type of the value to which the reference refers.</param>
        /// <param name="propertyPath">List of property paths (IDs) that form the path from the base entity or variable to this reference.</param>
        /// <param name="access">The read/write access of the reference.</param>
        /// <param name="isValid">Is the reference valid, or could it not be resolved?</param>
        protected ReferenceBase(string id, string name, ITypeReference type, IEnumerable<IPropertySegment> propertyPath, AccessType access, bool isValid)
        {
            // Id and Name may be null; unresolved references can have no entity or variable to
            // point to.
            Id = id;
            Name = name;
            Type = type;
            // PropertyPath is enumerated by FullName, GetHashCode and GetObjectData, so a null
            // path would break all of them. A top-level variable or entity should pass an empty
            // sequence instead.
            PropertyPath = propertyPath ?? throw new ArgumentNullException("propertyPath");
            Access = access;
            IsValid = isValid;
        }

        /// <summary>
        /// Constructor for de-serialization.
        /// </summary>
        protected ReferenceBase(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            // The key names and value types here must stay in step with GetObjectData; a renamed
            // key makes deserialization fail for data already stored.
            PropertyPath = (IEnumerable<IPropertySegment>)info.GetValue("PropertyPath", typeof(IEnumerable<IPropertySegment>));
            Type = (ITypeReference)info.GetValue("Type", typeof(ITypeReference));
            Access = (AccessType)info.GetValue("Access", typeof(AccessType));
            IsValid = info.GetBoolean("IsValid");
        }

        /// <summary>
        /// Protected default constructor.
        /// </summary>
        protected ReferenceBase() { }

        #endregion

        #region Methods

        /// <summary>
        /// Create a reference to a property of the value to which this instance refers.
        /// </summary>
        /// <param name="property">The type property referred to.</param>
        /// <param name="propertyOperator">The property operator (if any).</param>
        /// <returns>A new reference you can use to refer to the property of this reference.</returns>
        public abstract IReferenceExpressionData CreatePropertyReference(ITypeProperty property, string propertyOperator = ".");

        /// <summary>
        /// Resolve this reference to a new instance using the given instances as the (possibly partial) path to the value to return.
        /// If the givens reference is *already* valid, it will be returned. If it is null, the greatest valid sub-path of this reference is returned,
        /// provided there is at least one valid type in the path.
        /// </summary>
        public abstract IReference Resolve(IReference referenceToResolve);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ID of the entity or variable to which this reference refers.
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// Gets the name of the entity or variable to which this reference refers.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the full name (as you would find in an expression on the form) of the reference.
        /// </summary>
        public string FullName { get { return Name + string.Join(string.Empty, this.PropertyPath.Select(p => p.PropertyOperator + p.Name)); } }

        /// <summary>
        /// Gets the ordered list of property paths comprising the path from a top level reference (variable or entity) to the property referred to in this reference.
        /// </summary>
        public IEnumerable<IPropertySegment> PropertyPath { get; protected set; }

        /// <summary>
        /// Gets the the unresolved slice of this reference.
        /// </summary>
        public string UnresolvedSlice { get { return IsValid ? null : FullName; } }

        /// <summary>
        /// Gets the type of the value to which the referene refers, if known.
        /// </summary>
        public ITypeReference Type { get; protected set; }

        /// <summary>
        /// Gets the read/write access of the value to which this references refers.
        /// </summary>
        public AccessType Access { get; protected set; }

        /// <summary>
        /// Is this a valid reference, i.e. has it been properly resolved to an entity or variable on a form view?
        /// </summary>
        public bool IsValid { get; protected set; }

        /// <summary>
        /// Gets a boolean indicating if the reference is a pre-defined Beltaro system variable.
        /// </summary>
        public virtual bool IsSystemVariable { get { return false; } }
        
        /// <summary>
        /// Gets an enumerable collection of references to the properties of the object to which this reference refers.
        /// For example, if this is a reference to an object of type A which has 2 properties, B and C, both of which can be used within an expression, then this property will return
        /// 2 references, one to B and one to C.
        /// </summary>
        public IEnumerable<IReference> GetProperties()
        {
            // A reference whose type is unknown has no child properties and yields an empty
            // sequence rather than throwing. Each child is built lazily through
            // CreatePropertyReference with the default "." operator, so enumerating twice creates
            // new instances.
            return this.Type != null ? this.Type.GetProperties().Select<ITypeProperty, IReferenceExpressionData>(p => this.CreatePropertyReference(p)).Cast<IReference>() : Enumerable.Empty<IReference>();
        }

        #endregion

        #region Equality/ToString etc

        /// <summary>
        /// Determine if this reference is equal to the given object.
        /// </summary>
        public override bool Equals(object obj)
        {
            IReference other = obj as IReference;
            // Equality compares FullName rather than Name and PropertyPath separately, so two
            // references with the same name and the same operator-plus-name sequence match even if
            // their segments differ in other ways. Any IReference can match, not only
            // ReferenceBase subclasses.
            return other != null && this.Id == other.Id
                                 && this.FullName == other.FullName
                                 && this.Access == other.Access
                                 && (this.Type == null ? other.Type == null : this.Type.Equals(other.Type))
                                 && this.IsValid == other.IsValid;
        }

        /// <summary>
        /// Retrieves the hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            // Only Id and FullName feed the hash, so references that Equals treats as equal always
            // hash alike; Access, Type and IsValid may differ between references sharing a bucket.
            // A null Id hashes as 0, but a null PropertyPath (possible after the default
            // constructor) throws inside FullName.
            return (this.Id?.GetHashCode() ?? 0) ^ this.FullName.GetHashCode();
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Get the reference data for serialization.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", this.Id);
            info.AddValue("Name", this.Name);
            // The path is stored as an array snapshot so a lazily evaluated enumerable is not
            // serialized, and later changes to the source collection do not leak into the stored
            // data.
            info.AddValue("PropertyPath", this.PropertyPath.ToArray());
            info.AddValue("Access", this.Access);
            info.AddValue("Type", this.Type);
            info.AddValue("IsValid", this.IsValid);
        }

        #endregion
    }
}
