using System;
using System.CodeDom.Compiler;
using System.Text;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents a compilation failure
    /// </summary>
    public class CompilerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompilerException" /> class
        /// </summary>
        /// <param name="errors">A list of errors</param>
        /// <param name="code">The code that fails to compile</param>
        public CompilerException(CompilerErrorCollection errors, string code)
            : base(FormatMessage(errors))
        {
            // Code holds the full generated source so the line numbers in the message can be
            // matched to it.
            Code = code;
        }

        /// <summary>
        /// Gets the code that failed to compile
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Only errors are listed; warnings are left out. The compiler treats warnings as errors,
        /// so a run that fails only on warnings produces an empty message.
        /// </summary>
        private static string FormatMessage(CompilerErrorCollection errors)
        {
            StringBuilder sb = new StringBuilder();
            foreach (CompilerError error in errors)
            {
                // Gives one line per error, for example "Line 12: ; expected".
                if (!error.IsWarning)
                    sb.AppendLine(string.Format("Line {0}: {1}", error.Line, error.ErrorText));
            }
            return sb.ToString();
        }
    }
}
