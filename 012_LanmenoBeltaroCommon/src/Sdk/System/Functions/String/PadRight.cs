/*
 * Declares a function entry that accepts only string values and returns a string. It supplies the
 * call text to insert after a value and help text describing padding at the end of the string.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class PadRight : FunctionBase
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
                // This combines with the Method override below, so the text is exactly
                // ".PadRight(0, '')".
                return "." + Method + "(0, '')";
            }
        }

        public override string Method
        {
            get
            {
                // This name feeds Value above, so renaming it also changes the inserted call text.
                return "PadRight";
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
                return @"Returns a new string which is equal to the base string padded with spaces at its end. If a pad character is specified, then it will be used for the padding instead of a space.

Syntax:
[baseString].PadRight([width], [(optional) padCharacter])

Example usages: 
myStringVariable.PadRight(2)
myStringVariable.PadRight(2, 'a')";
            }
        }
    }
}
