using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The stored data of a property of a function or service. The value is stored with the name
    /// of its type ("valuetype"), so that a number or a plugin value reads back as the type it was.
    /// </summary>
    [Serializable]
    public class ImmutablePropertyData : IPropertyData, ISerializable
    {
        public ImmutablePropertyData(string id, string name, ITypeReference typeReference, object value, bool isVisible, ValueUseOption valueUsage)
        {
            Id = id;
            Name = name;
            TypeReference = typeReference;
            Value = value;
            IsVisible = isVisible;
            ValueUsage = valueUsage;
        }

        /// <summary>
        /// Copies the given data, or returns it if it already is stored data.
        /// </summary>
        public static ImmutablePropertyData From(IPropertyData data)
        {
            return data as ImmutablePropertyData ?? new ImmutablePropertyData(data.Id, data.Name, data.TypeReference, data.Value, data.IsVisible, data.ValueUsage);
        }

        protected ImmutablePropertyData(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("id");
            Name = info.GetString("name");
            TypeReference = (ITypeReference)info.GetValue("typereference", typeof(ITypeReference));
            var valueType = info.GetString("valuetype");
            Value = valueType == null ? null : info.GetValue("value", DomainTypes.Resolve(valueType, context));
            IsVisible = info.GetBoolean("isvisible");
            ValueUsage = (ValueUseOption)info.GetValue("valueusage", typeof(ValueUseOption));
        }

        public string Id { get; }

        public string Name { get; }

        public ITypeReference TypeReference { get; }

        ITypeReference IPropertyData.TypeReference
        {
            get => TypeReference;
            set => throw new NotSupportedException("The stored property data cannot be changed.");
        }

        public object Value { get; }

        public bool IsVisible { get; }

        public ValueUseOption ValueUsage { get; }

        public T GetValue<T>()
        {
            return Value is T value ? value : default(T);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", Id);
            info.AddValue("name", Name);
            info.AddValue("typereference", TypeReference);
            info.AddValue("valuetype", Value == null ? null : DomainTypes.GetAssemblyQualifiedName(Value.GetType()));
            info.AddValue("value", Value);
            info.AddValue("isvisible", IsVisible);
            info.AddValue("valueusage", ValueUsage);
        }
    }
}
