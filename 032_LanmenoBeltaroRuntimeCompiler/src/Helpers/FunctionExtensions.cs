using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers
{
    static class FunctionExtensions
    {
        public const string FunctionMethodNameFormat = "{0}_Execute";

        /// <summary>
        /// Gets the compiled method name of a function.
        /// </summary>
        public static string MethodName(this Function function)
        {
            // A function named "Sum" compiles to "Sum_Execute", passed through identifier
            // validation.
            return CodeDomHelpers.Instance.CreateValidIdentifier(string.Format(FunctionMethodNameFormat, function.Name));
        }
    }
}
