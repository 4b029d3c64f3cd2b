/*
 * Stands in for a reference whose text could not be resolved, keeping the name and the unresolved
 * text so they can be serialized and shown again. Every other reference member answers as if the
 * reference points at nothing: no id, type or properties, undefined access, and IsValid false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

[Serializable]
public sealed partial class InvalidReferencePlaceholder : IReference, IReferenceExpressionData, ISerializable
{
    public InvalidReferencePlaceholder(string name, string unresolvedSlice)
    {
        Name = name;
        UnresolvedSlice = unresolvedSlice;
    }

    /// <summary>
    /// Serialization constructor that reads back exactly the two entries GetObjectData writes.
    /// </summary>
    InvalidReferencePlaceholder(SerializationInfo info, StreamingContext _)
    {
        Name = info.GetString("Name");
        UnresolvedSlice = info.GetString("UnresolvedSlice");
    }

    public string Id => null;
    public string Name { get; private set; }
    /// <summary>
    /// There is no property path to add, so FullName is the bare name.
    /// </summary>
    public string FullName => Name;
    public IEnumerable<IPropertySegment> PropertyPath => Enumerable.Empty<IPropertySegment>();
    public string UnresolvedSlice { get; private set; }
    public AccessType Access => AccessType.Undefined;
    public ITypeReference Type => null;
    public bool IsSystemVariable => false;
    /// <summary>
    /// Always false, which lets callers tell this placeholder apart from a resolved reference.
    /// </summary>
    public bool IsValid => false;
    public IEnumerable<IReference> GetProperties() => Enumerable.Empty<IReference>();

    /// <summary>
    /// A property of an unresolved reference is unresolved as well; it keeps the name and extends
    /// the unresolved text.
    /// </summary>
    public IReferenceExpressionData CreatePropertyReference(ITypeProperty property, string propertyOperator = ".")
        => new InvalidReferencePlaceholder(Name, UnresolvedSlice + propertyOperator + property.Name);

    /// <summary>
    /// Nothing can be resolved against a reference that points at nothing.
    /// </summary>
    public IReference Resolve(IReference referenceToResolve) => null;

    /// <summary>
    /// Only Name and UnresolvedSlice are stored, because every other member is fixed by the class
    /// itself.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Name", Name);
        info.AddValue("UnresolvedSlice", UnresolvedSlice);
    }
}
