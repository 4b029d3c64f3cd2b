/*
 * Declares a function entry that accepts only string values and returns a string. It supplies a
 * no-argument call text and help text for lower-casing a string.
 */
using System;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class ToLower : FunctionBase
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
                // Method is inherited, not overridden here. This class also declares no
                // RequireRewriting or Rewrite override, unlike the conversion classes.
                return "." + Method + "()";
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
                return @"Returns a string equal to the base string but all in lower case.

Syntax:
[baseString].ToLower()

Example usage:
myStringVariable.ToLower()
(""Some Words"").ToLower()";
            }
        }
    }
}
