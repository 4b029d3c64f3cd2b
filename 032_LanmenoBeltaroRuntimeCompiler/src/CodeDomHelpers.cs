using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.ComponentModel;
using System.IO;
using Lanmeno.Beltaro.Plugin.Common.CodeGeneration;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using System.CodeDom.Compiler;
using Lanmeno.Beltaro.Plugin.Common;
using Microsoft.CSharp;
using System.Xml.Serialization;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class CodeDomHelpers : Plugin.Compiler.CodeDomHelpers
    {
        internal static CodeDomHelpers Instance = new CodeDomHelpers();

        /// <summary>
        /// Private construction to ensure singleton class
        /// </summary>
        private CodeDomHelpers()
        {
        }

        /// <summary>
        /// Creates a statement that will log a message in a Beltaro process at runtime
        /// </summary>
        /// <param name="logType">The log type</param>
        /// <param name="location">The log location</param>
        /// <param name="data">An optional CodeDom expression that will return log data</param>
        /// <returns>The new log statement</returns>
        internal static CodeExpressionStatement CreateLogStatement(ProcessLogType logType, string location, CodeExpression data = null)
        {
            var logParams = new List<CodeExpression>();
            // Emits a reference to ProcessLogType by its simple name, so the generated code needs
            // that type's namespace imported.
            logParams.Add(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(typeof(ProcessLogType).Name), logType.ToString()));
            logParams.Add(new CodePrimitiveExpression(location));
            if (data != null)
            {
                // The data expression is rendered to source and wrapped in a Func<object>, so it
                // is evaluated lazily by the logger rather than at the call site.
                string dataTypeName = Instance.CodeExpressionToLiteral(data);
                logParams.Add(new CodeSnippetExpression(String.Format("new Func<object>(()=>{0})", dataTypeName)));
            }

            return new CodeExpressionStatement(new CodeMethodInvokeExpression(
                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), CodeDomProcess.contextName), "Log",
                logParams.ToArray()));
        }

        internal CodeExpression CreateTypeConversionExpression(Type targetType, Type sourceType, CodeExpression source)
        {
            bool isUpcast;
            // A cast the compiler can check is used when possible; an upcast needs no cast at all.
            if (sourceType != null && sourceType.IsCastableTo(targetType, out isUpcast))
            {
                return isUpcast ? (CodeExpression)source : new CodeCastExpression(targetType, source);
            }
            // Interface targets are cast directly without conversion, so an incompatible value
            // only fails at runtime with an invalid cast.
            if (targetType.IsInterface)
            {
                // Ok, in this case we'd just like to cast it. It's up to the designer
                // to ensure that typed it isn't going to give them a runtime error.
                return new CodeCastExpression(targetType, source);
            }
            // Otherwise, use helper method
            return new CodeCastExpression(targetType,
                new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(Converter)), "ConvertTo",
                    new CodeTypeReference(targetType)), source));
        }

        internal string ToLiteral(object value)
        {
            return CodeExpressionToLiteral(new CodePrimitiveExpression(value));
        }

        internal string CodeExpressionToLiteral(CodeExpression expression)
        {
            var primitiveExpression = expression as CodePrimitiveExpression;
            // Only values whose TypeCode is Object, meaning not primitives, strings, decimals or
            // DateTime, take the TypeConverter path.
            if (primitiveExpression != null && primitiveExpression.Value != null && Type.GetTypeCode(primitiveExpression.Value.GetType()) == TypeCode.Object)
            {
                // Some objects don't convert well using CodeDom, so attempt to convert with TypeConverters instead
                return ObjectToLiteral(primitiveExpression);
            }

            return ExpressionToLiteral(expression);
        }

        internal string ConvertTypeNameToCodeExpression(string typeName)
        {
            return CodeExpressionToLiteral(new CodeTypeReferenceExpression(typeName));
        }

        private string ObjectToLiteral(CodePrimitiveExpression primitiveExpression)
        {
            object obj = primitiveExpression.Value;
            var typeConverter = TypeDescriptor.GetConverter(obj.GetType());

            // Falls back to plain CodeDom output when the type cannot round-trip through a string.
            if (typeConverter == null || !typeConverter.CanConvertFrom(typeof(string)) || !typeConverter.CanConvertTo(typeof(string)))
            {
                return ExpressionToLiteral(primitiveExpression);
            }

            // Emits code that rebuilds the value at runtime from its string form, for example
            // "(T)(new TConverter().ConvertFrom("text"))".
            return string.Format("({0})(new {1}().ConvertFrom({2}))", obj.GetType().FullName, typeConverter.GetType().FullName, ExpressionToLiteral(new CodePrimitiveExpression(typeConverter.ConvertTo(obj, typeof(string)))));
        }

        private string ExpressionToLiteral(CodeExpression expression)
        {
            using (var stringWriter = new StringWriter())
            {
                codeProvider.GenerateCodeFromExpression(expression, stringWriter, null);
                // Trims the surrounding whitespace the provider emits, so the literal can be
                // embedded inside other generated text.
                return stringWriter.ToString().Trim();
            }
        }

        /// <summary>
        /// Gets a variable declaration storing a new function context.
        /// </summary>
        internal static CodeVariableDeclarationStatement GetFunctionContextDeclaration(string loggerName, string functionID)
        {
            // Emitted as "var name = this.context_.GetFunctionContext(id)"; "var" relies on the C#
            // provider.
            return new CodeVariableDeclarationStatement(new CodeTypeReference("var"), loggerName, new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), CodeDomProcess.contextName), "GetFunctionContext", new CodePrimitiveExpression(functionID)));
        }
    }
}
