/*
 * Declares a function entry that accepts only string values and returns a boolean. It supplies a
 * one-argument call text and help text for testing whether a string begins with another string,
 * case sensitively.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class StartsWith : FunctionBase
    {
        public override Type ValidType
        {
            get
            {
                return typeof(string);
            }
        }

        public override string Value
        {
            get
            {
                // The escaped quotes produce one string literal with nothing between the quotes,
                // filling the single required reference-string argument.
                return "." + Method + "(\"\")";
            }
        }

        public override TypeInfo OutputType
        {
            get
            {
                // The boolean output type lets the inserted call be used wherever a true or false
                // value is expected.
                return TypeInfo.BooleanType;
            }
        }

        public override string Description
        {
            get
            {
                // The help's example shows case sensitivity: "Some" matches the start of "Some
                // Words" and gives true, while "some" gives false.
                return @"Returns a boolean value which is true if the string in brackets is at the beginning of the preceding string and false if it is not.

Syntax:
[stringToCheck].StartsWith([referenceString])

Example usages: 
myStringVariable.StartsWith(""Some Words"")
myStringVariable.StartsWith(anotherStringVariable)
(""Some Words"").StartsWith(myStringVariable)
(""Some Words"").StartsWith(""Words"")

Notes:
This check is case sensitive so <<(""Some Words"").StartsWith(""Some"")>> will return true while <<(""Some Words"").StartsWith(""some"")>> will return false.";
            }
        }
    }
}
