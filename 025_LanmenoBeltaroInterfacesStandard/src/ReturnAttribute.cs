/*
 * Class-level attribute holding one property id string, given to the constructor and exposed
 * read-only afterwards.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent;

[AttributeUsage(AttributeTargets.Class)]
public class ReturnAttribute : Attribute
{
    public ReturnAttribute(string returnValuePropertyId)
    {
        ReturnValuePropertyId = returnValuePropertyId;
    }

    public string ReturnValuePropertyId { get; }
}
