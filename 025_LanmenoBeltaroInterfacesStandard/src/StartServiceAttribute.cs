/*
 * Class-level attribute storing one property id string read-only. It has the same shape as the
 * stop attribute but is a separate type.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent;

[AttributeUsage(AttributeTargets.Class)]
public class StartServiceAttribute : Attribute
{
    public StartServiceAttribute(string serviceReferencePropertyId)
    {
        ServiceReferencePropertyId = serviceReferencePropertyId;
    }

    public string ServiceReferencePropertyId { get; }
}
