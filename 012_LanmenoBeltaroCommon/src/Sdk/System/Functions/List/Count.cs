/*
 * Defines the list Count entry for List<T> bases, with a parameterless snippet and an Int32 result
 * type.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Count : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<>); } }
        /// <summary>
        /// The inserted ".Count()" has parentheses, so it names the Count method rather than the
        /// List&lt;T&gt;.Count property.
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// Int32 matches the int that LINQ's Count returns, both with and without a condition.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.Int32Type; } }
        public override string Description
        {
            get
            {
                return
                    "Returns the number of elements in a sequence..\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Count([(optional)condition])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfCars.Count()\r\n" +
                    "listOfPeople.Count(person => person.Name == \"John\")";
            }
        }
    }
}
