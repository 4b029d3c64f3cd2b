using System.Globalization;
using System.Text;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers
{
    static class StringExtensions
    {
        /// <summary>
        /// Output is split into concatenated literals only every this many characters, instead of
        /// every 1024.
        /// </summary>
        private const int MaxStringChunkSize = 2796198;
        /// <remarks>
        /// <para>IMPORTANT: Modified version of CodeGeneratorSupportsCode.QuoteSnippeString. </para>
        /// <para>CodeGeneratorSupportsCode.QuoteSnippeString will automattically split a string into chunks of 1024
        /// which is known to cause serious performance issues for Jint on very large strings (0.5MB+). </para>
        /// <para>Fix currently increases the string chunk size to max combined scripts, this however could be improved to only 
        /// increase the chunk size when a C# snippet (Jint script) is known to be large.</para>
        /// </remarks>
        public static string ToQuoteSnippetStringCStyle(this string value)
        {
            var stringBuilder = new StringBuilder(value.Length + 5);
            int length = value.Length;

            // The literal starts on a new line so that chunk breaks line up in the generated
            // source.
            stringBuilder.Append("\r\n\"");

            for (int i = 0; i < value.Length; i++)
            {
                switch (value[i])
                {
                    case '\u2028':
                    case '\u2029':
                        int num = value[i];
                        stringBuilder.Append("\\u");
                        stringBuilder.Append(num.ToString("X4", CultureInfo.InvariantCulture));
                        break;

                    case '\\':
                        stringBuilder.Append("\\\\");
                        break;

                    case '\'':
                        stringBuilder.Append("\\'");
                        break;

                    case '\t':
                        stringBuilder.Append("\\t");
                        break;

                    case '\n':
                        stringBuilder.Append("\\n");
                        break;

                    case '\r':
                        stringBuilder.Append("\\r");
                        break;

                    case '"':
                        stringBuilder.Append("\\\"");
                        break;

                    case '\0':
                        stringBuilder.Append("\\0");
                        break;

                    default:
                        stringBuilder.Append(value[i]);
                        break;
                }

                // Index 0 never splits. When a chunk would end between a surrogate pair, the low
                // surrogate is appended first so the pair stays in one literal.
                if (i > 0 && i % MaxStringChunkSize == 0)
                {
                    if (char.IsHighSurrogate(value[i]) && i < length - 1 && char.IsLowSurrogate(value[i + 1]))
                        stringBuilder.Append(value[++i]);

                    stringBuilder.Append("\"+\r\n");
                    stringBuilder.Append('"');
                }
            }

            stringBuilder.Append("\"");
            return stringBuilder.ToString();
        }
    }
}
