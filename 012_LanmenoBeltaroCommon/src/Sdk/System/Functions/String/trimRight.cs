/*
 * Declares a string function mapped to the built-in TrimEnd, inserted as ".TrimEnd()" with a
 * string result and help text.
 */
namespace Lanmeno.Beltaro.Common.SDK.System.Functions.String
{
    public class TrimRight : FunctionBase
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
                // Inserted with no arguments, so it uses TrimEnd's parameterless form, which
                // strips trailing white-space characters: " ab  " becomes " ab".
                return string.Format(".{0}()", this.Method);
            }
        }

        public override string Method
        {
            get
            {
                return "TrimEnd";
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
    @"Returns a string equal to the base string with all spaces removed from the end.

Syntax:
[baseString].TrimEnd()

Example usage:
myStringVariable.TrimEnd()
(""    Some Words    "").TrimEnd()";
            }
        }
    }
}
