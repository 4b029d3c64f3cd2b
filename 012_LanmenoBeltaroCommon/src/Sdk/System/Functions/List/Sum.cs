/*
 * Defines the list Sum entry for List<T> bases. It supplies a parameterless snippet, and its
 * result type is left unknown.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Sum : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<>); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// In LINQ the sum keeps the numeric type of the elements or the selector, so a
        /// List&lt;long&gt; sums to long and a List&lt;decimal&gt; sums to decimal.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.UnknownType; } }
        public override string Description
        {
            get
            {
                return
                    "Computes the sum of a sequence of numeric values.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Sum([(optional)selector])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfNumbers.Sum()\r\n" +
                    "listOfPeople.Sum(person => person.Age)";
            }
        }
    }
}
