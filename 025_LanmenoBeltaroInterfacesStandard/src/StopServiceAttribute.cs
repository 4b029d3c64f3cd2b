/*
 * Class-level attribute storing one property id string read-only. It has the same shape as the
 * start attribute but is a separate type.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent;

[AttributeUsage(AttributeTargets.Class)]
public class StopServiceAttribute : Attribute
{
    public StopServiceAttribute(string serviceReferencePropertyId)
    {
        ServiceReferencePropertyId = serviceReferencePropertyId;
    }

    public string ServiceReferencePropertyId { get; }
}
