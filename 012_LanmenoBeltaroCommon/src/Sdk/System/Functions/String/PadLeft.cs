/*
 * Declares a function entry that accepts only string values and returns a string. It supplies the
 * call text to insert after a value and help text describing padding at the start of the string.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class PadLeft : FunctionBase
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
                // Method is inherited, not overridden here. The inserted text is therefore a dot,
                // then whatever name the base supplies, then the fixed arguments (0, '').
                return $".{Method}(0, '')";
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
                return @"Returns a new string which is equal to the base string padded with spaces at its start. If a pad character is specified, then it will be used for the padding instead of a space.

Syntax:
[baseString].PadLeft([width], [(optional) padCharacter])

Example usages: 
myStringVariable.PadLeft(2)
myStringVariable.PadLeft(2, 'a')";
            }
        }
    }
}
