/*
 * Defines the entry that turns a List<byte> base into a string using a named encoding. It
 * overrides Method and inserts a snippet whose argument is a placeholder, and it has no rewriting
 * override.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Common.SDK.System.Functions.List_Byte
{
    public class ToString : FunctionBase
    {
        public override Type ValidType { get { return typeof(List<byte>); } }
        /// <summary>
        /// The quoted "[encoding]" is inserted literally, so the result is
        /// ".ToString(\"[encoding]\")". The bracketed text is a placeholder, not one of the
        /// encoding names listed below.
        /// </summary>
        public override string Value { get { return "." + Method + "(\"[encoding]\")"; } }
        /// <summary>
        /// Returning "ToString" here fixes the name that Value concatenates.
        /// </summary>
        public override string Method { get { return "ToString"; } }
        public override TypeInfo OutputType { get { return TypeInfo.StringType; } }
        public override string Description
        {
            get
            {
                return
                    "Returns a string from a sequence of bytes. \r\n" +
                    "The bytes are converted to characters using the encoding supplied.\r\n" +
                    "\r\n" +
                    "Syntax:\r\n" +
                    "[List<Byte>].ToString([encoding])\r\n" +
                    "\r\n" +
                    "Encoding may be:\r\n" +
                    "Default\r\n" +
                    "ASCII\r\n" +
                    "Unicode\r\n" +
                    "UTF32\r\n" +
                    "UTF7\r\n" +
                    "UTF8\r\n" +
                    "\r\n" +
                    "Example:\r\n" +
                    "listOfBytesVariable.ToString(\"UTF8\")";
            }
        }
    }
}
