/*
 * Declares a function entry that accepts only string values and returns a string. It supplies a
 * two-argument call text and help text for replacing every occurrence of one substring with
 * another.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class Replace : FunctionBase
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
                // The escaped quotes produce two string literals with nothing between the quotes,
                // one for each required argument: the original text and the new text.
                return "." + Method + "(\"\", \"\")";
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
                // The case-sensitive note agrees with string.Replace(string, string), which
                // compares ordinally. For example, "Words" does not match "words".
                return @"Returns a new string which is equal to the base string with all occurences of the a specified original string inside the base string being replaced with the specified new string.

Syntax:
[baseString].Replace([originalString], [newString])

Example usages: 
myStringVariable.Replace(anotherStringVariable, someOtherStringVariable)
myStringVariable.Replace(anotherStringVariable, ""Words"")
(""Some Words"").Replace(""Words"", someOtherStringVariable)
(""Some Words"").Replace(""Words"", ""words"")

Note:
This operation is case sensitive so <<(""Some Words"").Replace(""Words"", ""word"")>> will return ""Some word"" while <<(""Some Words"").Replace(""words"", ""word"")>> will return ""Some Words"".";
            }
        }
    }
}
