/*
 * Plain mutable holder for one parameter's name, type name, value, reference-passing flags,
 * direction and property name; only Direction gets a starting value, FieldDirection.In, and every
 * other property starts at its type default.
 */
using System.CodeDom;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Runtime.Compiler.Helpers;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class CodeDomParameter
    {
        public CodeDomParameter()
        {
            Direction = FieldDirection.In;
        }

        public string Name { get; set; }
        public string TypeName { get; set; }
        public object Value { get; set; }
        public bool PassAsReference { get; set; }
        public string PassAsReferenceOriginalTypeName { get; set; }
        public FieldDirection Direction { get; set; }
        public string PropertyName { get; set; }
    }
}
