/*
 * Declares the Substring function for string values, with a string output type and help text that
 * covers both the one- and two-argument calls.
 */
namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class SubString : FunctionBase
    {
        public override global::System.Type ValidType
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
                // Inserts ".Substring(0)", supplying a start index so the inserted text is already
                // a complete call. Substring(0) returns the whole string, and the optional length
                // is not included.
                return string.Format(".{0}(0)", this.Method);
            }
        }

        public override string Method
        {
            get
            {
                return "Substring";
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
                return
                @"Returns a string which is equal to the base string from a specified index onwards. If a length is specified then only that many characters are taken from the start index onwards.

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
