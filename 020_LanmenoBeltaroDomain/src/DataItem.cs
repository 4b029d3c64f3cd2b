using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

/// <summary>
/// A data item reference.
/// This class uses the builder pattern because it is used to create new instances when resolving references,
/// to support immutability (i.e. prevent property values changing after a validation has been done)
/// </summary>
[Serializable]
public class DataItem : ReferenceBase
{
    /// <summary>
    /// Initialise a new instance of the DataItem class
    /// </summary>
    /// <param name="id">The unique ID of the data item</param>
    /// <param name="name">The name of the data item</param>
    /// <param name="type">The type of the data item</param>
    /// <param name="propertyPath">The property path of the data item reference</param>
    /// <param name="access">The access level of the data item that has been used</param>
    /// <param name="isValid">Is the referenced defined/valid?</param>
    public DataItem(string id, string name, ITypeReference type, IEnumerable<IPropertySegment> propertyPath = null, AccessType access = AccessType.ReadWrite, bool isValid = true)
        : base(id, name, type, propertyPath ?? Enumerable.Empty<IPropertySegment>(), access, isValid)
    {
    }

    protected DataItem(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }

    public override IReferenceExpressionData CreatePropertyReference(ITypeProperty property, string propertyOperator = ".")
    {
        return CreateReference(property, propertyOperator);
    }

    /// <summary>
    /// Id matching is tried over the whole path first, and name matching only runs if any segment
    /// fails by id. So one renamed property makes the whole path resolve by name, not just that
    /// segment.
    /// </summary>
    public override IReference Resolve(IReference referenceToResolve)
    {
        if (!referenceToResolve.PropertyPath.Any())
        {
            // Return a reference with no property path if there is no property path to resolve
            return PropertyPath.Any() ? new DataItem(Id, Name, Type, Enumerable.Empty<IPropertySegment>(), Access, IsValid) : this;
        }
        else
        {
            // Resolve by IDs first, then names
            var resolvedReference = GetPropertyReference(referenceToResolve.PropertyPath, (propSegment, typeProp) => propSegment.Id == typeProp.Id) ??
                GetPropertyReference(referenceToResolve.PropertyPath, (propSegment, typeProp) => propSegment.Name == typeProp.Name);

            // Set IsValid to false if the base reference was invalid
            return resolvedReference == null || IsValid ? resolvedReference : resolvedReference.WithIsValid(false);
        }
    }

    /// <summary>
    /// Returns the same instance when the id is unchanged, so callers can compare by reference.
    /// </summary>
    internal DataItem WithId(string id) => Id != id ? new DataItem(id, Name, Type, PropertyPath, Access, IsValid) : this;

    public DataItem WithIsValid(bool isValid) => new(Id, Name, Type, PropertyPath, Access, isValid);

    /// <summary>
    /// Resolve a complex property reference, applying the same resolution algorithm as the method above
    /// but with additional condition logic passed in
    /// </summary>
    /// <param name="propertyPath">The property path to resolve</param>
    /// <param name="doesPropertyMatch">Function that determines if a given complex property reference
    /// should be matched against the TypeReference property being evaluted</param>
    /// <returns>The DataItem reference created upon successful resolution, or null if no resolution occurred</returns>
    private DataItem GetPropertyReference(IEnumerable<IPropertySegment> propertyPath, Func<IPropertySegment, ITypeProperty, bool> doesPropertyMatch)
    {
        // Without a type there are no properties to match, so the path stays unresolved.
        if (Type == null) return null;

        var firstPropertySegment = propertyPath.FirstOrDefault();
        if (firstPropertySegment == null) return null;

        // If several properties match, the first one returned by GetProperties wins.
        var prop = Type.GetProperties().FirstOrDefault(p => doesPropertyMatch(firstPropertySegment, p));
        if (prop == null) return null;

        var newReference = CreateReference(prop, firstPropertySegment.PropertyOperator);

        var remainingProperties = propertyPath.Skip(1);

        // Each segment is matched against the previous property's type, one level per call. A path
        // like a.b.c makes three nested lookups and returns null if any level fails.
        return remainingProperties.Any() ? newReference.GetPropertyReference(remainingProperties, doesPropertyMatch) : newReference;
    }

    /// <summary>
    /// The new reference keeps the root Id and Name, takes the property's type and access, and is
    /// always marked valid. Resolve is what carries an invalid base through.
    /// </summary>
    private DataItem CreateReference(ITypeProperty property, string propertyOperator)
        => new(Id, Name, property.TypeReference, PropertyPath.Append(new PropertySegment(property.Id, property.Name, propertyOperator)), property.Access, true);

    [Serializable]
    private class PropertySegment : IPropertySegment, ISerializable
    {
        public PropertySegment(string id, string name, string propertyOperator)
        {
            Id = id;
            Name = name;
            PropertyOperator = propertyOperator;
        }

        /// <summary>
        /// Keys come from nameof, so renaming a property changes the stored key and breaks reading
        /// data that was already serialized.
        /// </summary>
        protected PropertySegment(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString(nameof(Id));
            Name = info.GetString(nameof(Name));
            PropertyOperator = info.GetString(nameof(PropertyOperator));
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public string PropertyOperator { get; private set; }

        /// <summary>
        /// These keys must stay the same as the ones read in the serialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Id), Id);
            info.AddValue(nameof(Name), Name);
            info.AddValue(nameof(PropertyOperator), PropertyOperator);
        }
    }
}
