/*
 * Defines the list Any entry, which accepts List<T> bases, inserts a parameterless snippet and
 * reports a Boolean result.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List
{
    public class Any : FunctionBase
    {
        /// <summary>
        /// typeof(List&lt;&gt;) is the open generic definition. It equals
        /// typeof(List&lt;int&gt;).GetGenericTypeDefinition(), but it is not equal to
        /// typeof(List&lt;int&gt;) itself.
        /// </summary>
        public override Type ValidType { get { return typeof(List<>); } }
        /// <summary>
        /// The snippet has no condition argument, even though the help text allows one.
        /// </summary>
        public override string Value { get { return "." + Method + "()"; } }
        public override TypeInfo OutputType { get { return TypeInfo.BooleanType; } }
        public override string Description
        {
            get
            {
                return
                    "Determines whether a sequence contains any elements.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[list].Any([(optional)condition])\r\n" +
                    "\r\n" +
                    "Example usages: \r\n" +
                    "listOfCars.Any()\r\n" +
                    "listOfPeople.Any(person => person.Name == \"John\")";
            }
        }
    }
}
