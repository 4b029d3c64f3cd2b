/*
 * Describes a reference used in an expression: its short and full names, property path, type, and
 * whether it is a system variable or valid. CreatePropertyReference derives a reference to a given
 * property, reached through an operator that defaults to a dot.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IReferenceExpressionData
    {
        string Name { get; }

        string FullName { get; }

        IEnumerable<IPropertySegment> PropertyPath { get; }

        ITypeReference Type { get; }

        bool IsSystemVariable { get; }

        bool IsValid { get; }

        IReferenceExpressionData CreatePropertyReference(ITypeProperty property, string propertyOperator = ".");
    }
}
