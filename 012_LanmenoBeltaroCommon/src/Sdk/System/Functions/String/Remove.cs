/*
 * Declares a function entry that accepts only string values and returns a string. It supplies a
 * one-argument call text and help text for dropping characters from a start index onward.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class Remove : FunctionBase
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
                // Only the start index is filled in, with 0, because the count is optional. This
                // gives a one-argument call through the inherited Method name.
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
                // The help states the bounds rule: the start index must be within 0 to the string
                // length, and start plus count must not pass that length.
                return @"Returns a new string which is equal to the base string with all characters past the specified start index removed. If a count is specified then only that many characters are removed.

Syntax:
[baseString].Remove([startIndex], [(optional) count])

Example usages: 
myStringVariable.Remove(2)
myStringVariable.Remove(2, 2)
(""Some Words"").Remove(2)
(""Some Words"").Remove(2, 4)

Note:
If the specified start index is smaller than 0 or bigger than the length of the base string or the count added to the start index is beyond the length of the base string, then an exception will be thrown.";
            }
        }
    }
}
