/*
 * Defines the list Average entry for List<T> bases. It supplies a parameterless snippet, and its
 * result type is left unknown.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Average : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<>); } }
        public override string Value { get { return "." + Method + "()"; } }
        /// <summary>
        /// The type of the result follows the element or selector type, which this class does not
        /// inspect. In LINQ, Average over ints yields double, while Average over decimals yields
        /// decimal.
        /// </summary>
        public override TypeInfo OutputType { get { return TypeInfo.UnknownType; } }
        public override string Description
        {
            get
            {
                return
                    "Computes the average of a sequence of numeric values.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Average([(optional)selector])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfNumbers.Average()\r\n" +
                    "listOfPeople.Average(person => person.Age)";
            }
        }
    }
}
