/*
 * Class-level attribute that records a single property id string at construction. AllowMultiple
 * keeps its default of false, so at most one copy of this attribute is allowed per class.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RunServiceFunctionAttribute : Attribute
    {
        public RunServiceFunctionAttribute(string serviceFunctionReferencePropertyId)
        {
            ServiceFunctionReferencePropertyId = serviceFunctionReferencePropertyId;
        }

        public string ServiceFunctionReferencePropertyId { get; }
    }
}
