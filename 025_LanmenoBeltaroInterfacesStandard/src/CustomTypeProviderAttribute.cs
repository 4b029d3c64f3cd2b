/*
 * Attaches one property-name string to a class; the constructor stores it and the read-only
 * property exposes it unchanged.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent;

[AttributeUsage(AttributeTargets.Class)]
public class CustomTypeProviderAttribute : Attribute
{
    public CustomTypeProviderAttribute(string valuePropertyName)
    {
        ValuePropertyName = valuePropertyName;
    }

    public string ValuePropertyName { get; }
}
