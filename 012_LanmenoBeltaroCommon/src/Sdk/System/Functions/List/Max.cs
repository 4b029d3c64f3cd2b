/*
 * Defines the list Max entry for List<T> bases. It supplies a parameterless snippet, and its
 * result type is left unknown.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Max : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<>); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// The result takes the element type, or the selector's type when a selector is given. For
        /// example, Max over a List&lt;long&gt; yields long, while Max with person =&gt; person.Age
        /// yields the Age type.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.UnknownType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns the maximum value in a sequence of values.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Max([(optional)condition])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfNumbers.Max()\r\n" +
                    "listOfPeople.Max(person => person.Age)";
            }
        }
    }
}
