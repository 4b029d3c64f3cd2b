/*
 * Setting serialized through ISerializable so that a secret's value is not written: GetObjectData
 * stores Id, Name and the TypeReference under the key Type, then either Value or, for a secret,
 * only a Secret flag. The private constructor reads the same keys back, so a reloaded secret has
 * Secret true and a null Value.
 */
using System;
using System.Runtime.Serialization;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Persistence.Model
{
    [Serializable]
    internal sealed class Setting : ISerializable
    {
        public Setting()
        { }

        private Setting(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            Name = info.GetString("Name");
            TypeReference = (ITypeReference)info.GetValue("Type", typeof(ITypeReference));
            // A secret entry carries no Value key, so Value falls back to null; a non-secret entry
            // carries no Secret key, so Secret falls back to false.
            Value = info.TryGetValue("Value", out string value) ? value : null;
            Secret = info.TryGetValue("Secret", out bool secret) && secret;
        }

        public string Id { get; init; }
        public string Name { get; init; }
        public ITypeReference TypeReference { get; init; }
        public string Value { get; init; }
        public bool Secret { get; init; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("Name", Name);
            info.AddValue("Type", TypeReference);
            if (Secret)
            {
                info.AddValue("Secret", Secret);
            }
            else
            {
                info.AddValue("Value", Value);
            }
        }
    }
}
