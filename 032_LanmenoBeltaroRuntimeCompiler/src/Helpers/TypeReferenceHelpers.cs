/*
 * Produces CodeDom initialiser expressions for a type reference and looks up default field values
 * on custom types. CreateValue checks generated lists first, then compiled CLR types, then custom
 * or generated types; any other reference raises NotSupportedException. A CSharpExpression value
 * becomes a snippet that most branches prefer over a constructed default.
 */
using System;
using System.CodeDom;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers
{
    static class TypeReferenceHelpers
    {
        public static CodeExpression CreateValue(this ITypeReference typeReference, bool initialiseToNull, TypeResolver typeResolver, object val = null)
        {
            var expr = val is CSharpExpression ? new CodeSnippetExpression((val as CSharpExpression).GetExpression()) : null;

            // For a generated list, initialiseToNull does not yield null: it skips the snippet and
            // creates an empty list of the resolved type.
            if (typeReference.IsList && typeReference.IsGenerated)
            {
                // If it's an expression (currently can only be CSharp expression), better return that.
                if (!initialiseToNull && expr != null)
                    return expr;

                return new CodeObjectCreateExpression(typeResolver.GetTypeName(typeReference));
            }
            if (typeReference.IsCompiled)
            {
                var baseType = typeReference.GetUnderlyingType();

                // For compiled types a snippet is returned even when initialiseToNull is set.
                if (expr != null) return expr;
                // An empty string counts as no value. For an int base type, "" becomes 0 through
                // GetDefault, while "5" is converted to 5 by ChangeType.
                var tempVal = (val is string && string.IsNullOrEmpty(val as string)) ? null : val;
                tempVal = tempVal == null ? GetDefault(baseType) : Convert.ChangeType(tempVal, baseType);
                // A DateTime is emitted as a constructor call over its tick count, e.g. new
                // DateTime(ticks), so the exact value is rebuilt.
                if (baseType == typeof(DateTime))
                {
                    return new CodeObjectCreateExpression(typeof(DateTime), new CodePrimitiveExpression(((DateTime)tempVal).Ticks));
                }
                return new CodePrimitiveExpression(tempVal);
            }
            if (typeReference is CustomTypeReference || typeReference.IsGenerated)
            {
                // The literal null is returned before any snippet is considered.
                if (initialiseToNull)
                {
                    return new CodeSnippetExpression("null");
                }

                // If it's an expression (currently can only be CSharp expression), better return that.
                if (expr != null)
                    return expr;
                
                return new CodeObjectCreateExpression(typeResolver.GetTypeName(typeReference));
            }
            throw new NotSupportedException($"Cannot create value assignment for type [{typeReference.GetType().Name}].");
        }

        public static string GetDefaultFieldValue(this CustomTypeReference customTypeReference, string fieldName)
        {
            // Field names match case-insensitively, and SingleOrDefault throws if two fields
            // differ only in case.
            var property = customTypeReference.Properties.SingleOrDefault(field => field.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase));
            if (property == null)
            {
                throw new Exception(string.Format("Cannot locate field [{0}] in type [{1}].", fieldName, customTypeReference.Name));
            }
            return property.DefaultValue;
        }

        /// <summary>
        /// Strings default to empty rather than null, value types to their zero instance, and other
        /// reference types to null.
        /// </summary>
        private static object GetDefault(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
