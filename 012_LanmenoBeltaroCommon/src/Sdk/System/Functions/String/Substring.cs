/*
 * Declares a function entry that accepts only string values and returns a string. It supplies a
 * one-argument call text and help text for taking the part of a string from a start index onward.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class Substring : FunctionBase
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
                // Only the start index is filled in, with 0, because the length is optional. A
                // start of 0 returns the whole base string.
                return "." + Method + "(0)";
            }
        }

        public override TypeInfo OutputType
        {
            get
            {
                return TypeInfo.StringType;
            }
        }

        public override string Description
        {
            get
            {
                // In the help example, ("Some Words").Substring(2, 3) takes three characters from
                // index 2, giving "me ".
                return @"Returns a string which is equal to the base string from a specified index onwards. If a length is specified then only that many characters are taken from the start index onwards.

Syntax:
[baseString].Substring([startIndex], [(optional)length])

Example usages: 
myStringVariable.Substring(2)
myStringVariable.Substring(2, 4)
(""Some Words"").Substring(2)
(""Some Words"").Substring(2, 3)

Notes:
If the start index is negative or bigger than the length of the base string, an exception will be thrown.";
            }
        }
    }
}
