/*
 * Defines the list Min entry for List<T> bases. It supplies a parameterless snippet, and its
 * result type is left unknown.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Min : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<>); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// The result type follows the element or selector type. For example, Min over a
        /// List&lt;double&gt; yields double, and Min over a List&lt;int&gt; yields int.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.UnknownType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns the minimum value in a sequence of values.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Min([(optional)selector])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfNumbers.Min()\r\n" +
                    "listOfPeople.Min(person => person.Age)";
            }
        }
    }
}
