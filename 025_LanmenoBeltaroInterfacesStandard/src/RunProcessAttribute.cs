/*
 * Class-level attribute carrying one property id string. AllowMultiple keeps its default of false,
 * so a class can carry this attribute at most once.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RunProcessAttribute : Attribute
    {
        public RunProcessAttribute(string processReferencePropertyId)
        {
            ProcessReferencePropertyId = processReferencePropertyId;
        }

        public string ProcessReferencePropertyId { get; }
    }
}
