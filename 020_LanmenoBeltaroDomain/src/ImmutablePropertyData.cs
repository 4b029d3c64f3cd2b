/*
 * Holds one property value with its id, value-usage option and type reference, and serializes it
 * in one of two formats chosen by the StreamingContext. When the context carries an ISerializer,
 * the persistence format is used: it stores the type reference under "Type" and records a value
 * type only when the type reference cannot supply it. Any other context uses the copy/paste
 * format, which records the value's assembly-qualified type name. WithValue and WithTypeReference
 * return new instances instead of changing this one.
 */
using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Persistence;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

[Serializable]
public class ImmutablePropertyData : ISerializable
{
    public ImmutablePropertyData
    (
        string id,
        object value,
        ValueUseOption valueUsage,
        ITypeReference typeReference
    )
    {
        Id = id;
        Value = value;
        ValueUsage = valueUsage;
        TypeReference = typeReference;
    }

    /// <summary>
    /// Reads the same format that GetObjectData wrote for this kind of context, so writer and
    /// reader must agree on whether the context holds an ISerializer.
    /// </summary>
    protected ImmutablePropertyData(SerializationInfo info, StreamingContext context)
    {
        if (IsPersistence(context))
            LoadFromPersistenceData(info, context);
        else
            LoadFromCopyPasteData(info, context);
    }

    public string Id { get; private set; }
    public object Value { get; private set; }
    public ValueUseOption ValueUsage { get; private set; }
    public ITypeReference TypeReference { get; private set; }

    public ImmutablePropertyData WithValue(object value)
        => new(Id, value, ValueUsage, TypeReference);

    public ImmutablePropertyData WithTypeReference(ITypeReference typeReference)
        => new(Id, Value, ValueUsage, typeReference);

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        if (IsPersistence(context))
            AddPersistenceData(info, context);
        else
            AddCopyPasteData(info, context);
    }

    private void LoadFromCopyPasteData(SerializationInfo info, StreamingContext context)
    {
        // Copy / paste data
        Id = info.GetString("Id");
        var valueType = info.GetString("ValueType");
        if (valueType is null)
            Value = null;
        else
        {
            // Passing false makes an unknown type name yield null instead of throwing, so the
            // exception below can report the name.
            var value = Type.GetType(valueType, false);
            if (value is null)
                throw new Exception($"Cannot create type from {valueType}.");
            Value = info.GetValue("Value", value);
        }

        ValueUsage = (ValueUseOption)info.GetValue("ValueUsage", typeof(ValueUseOption));
        TypeReference = (ITypeReference)info.GetValue("TypeReference", typeof(ITypeReference));
    }

    private void AddCopyPasteData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Id", Id);
        // A null Value stores a null type name, which the reader turns back into a null Value
        // without reading "Value".
        info.AddValue("ValueType", Value?.GetType()?.AssemblyQualifiedName);
        info.AddValue("Value", Value);
        info.AddValue("ValueUsage", ValueUsage);
        info.AddValue("TypeReference", TypeReference);
    }

    private void LoadFromPersistenceData(SerializationInfo info, StreamingContext context)
    {
        Id = info.GetString("Id");
        TypeReference = (ITypeReference)info.GetValue("Type", typeof(ITypeReference));
        ValueUsage = (ValueUseOption)info.GetValue("ValueUsage", typeof(ValueUseOption));

        var valueType = GetValueType(info, context, TypeReference);
        Value = valueType == null ? null : info.GetValue("Value", valueType);
    }

    private void AddPersistenceData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("Id", Id);
        info.AddValue("Type", TypeReference);
        info.AddValue("ValueUsage", ValueUsage);
        info.AddValue("Value", Value);
        AddValueType(info, context);
    }

    /// <summary>
    /// Example: a compiled type reference with underlying type int and a Value of 5 writes no
    /// "ValueType" entry, because the reader can take int from the reference. A long Value under
    /// that reference, or any non-null Value under an uncompiled reference, writes the type name
    /// produced by the context's serializer.
    /// </summary>
    private void AddValueType(SerializationInfo info, StreamingContext context)
    {
        if (TypeReference?.IsCompiled ?? false)
        {
            var underlying = TypeReference.GetUnderlyingType();
            if (Value == null || Value.GetType() == underlying)
                return;
        }

        var valueType = Value == null ? null : (context.Context as ISerializer).FromType(Value.GetType());
        info.AddValue("ValueType", valueType);
    }

    private static Type GetValueType(SerializationInfo info, StreamingContext context,
        ITypeReference typeReference)
    {
        // An explicit "ValueType" entry takes precedence over the type reference, and a stored
        // null means the value was null.
        if (info.TryGetValue<string>("ValueType", out var valueType))
            return valueType is null
                ? null
                : (context.Context as ISerializer).ToType(valueType) ??
                  throw new Exception($"Cannot create type from {valueType}.");

        if (typeReference is {IsCompiled: true})
            return typeReference.GetUnderlyingType();

        // Reached when there is no "ValueType" entry and the type reference is null or not
        // compiled, so the value's type cannot be known.
        throw new Exception("Cannot retrieve compiled type from typereference.");
    }

    private static bool IsPersistence(StreamingContext context)
        => context.Context is ISerializer;
}
