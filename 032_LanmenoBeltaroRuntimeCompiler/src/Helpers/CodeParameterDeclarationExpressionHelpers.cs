/*
 * Stores two markers on a CodeDom parameter declaration in its UserData dictionary and reads them
 * back: whether it is passed by reference, and the type name it had before. A getter returns false
 * or null when the marker was never set.
 */
using System;
using System.CodeDom;
using System.Collections;

namespace Lanmeno.Beltaro.Runtime.Compiler.Helpers {
    public static class CodeParameterDeclarationExpressionHelpers {
        /// <summary>
        /// The setters and getters must use these same keys to find each other's values.
        /// </summary>
        private const string passAsReferenceKey = "PassAsReference";
        private const string passAsReferenceOriginalTypeNameKey = "PassAsReferenceOriginalTypeName";

        public static bool GetPassAsReference(this CodeParameterDeclarationExpression ex) {
            return GetValue(ex.UserData, passAsReferenceKey, false);
        }

        public static void SetPassAsReference(this CodeParameterDeclarationExpression ex, bool passAsReference) {
            ex.UserData[passAsReferenceKey] = passAsReference;
        }

        public static string GetPassAsReferenceOriginalTypeName(this CodeParameterDeclarationExpression ex) {
            return GetValue<string>(ex.UserData, passAsReferenceOriginalTypeNameKey, null);
        }

        public static void SetPassAsReferenceOriginalTypeName(this CodeParameterDeclarationExpression ex, string typeName) {
            ex.UserData[passAsReferenceOriginalTypeNameKey] = typeName;
        }

        private static T GetValue<T>(IDictionary data, string key, T defaultValue) {
            // A missing key returns the caller's default instead of throwing.
            if(!data.Contains(key)) {
                return defaultValue;
            }
            return ConvertToType<T>(data[key]);
        }

        /// <summary>
        /// Stored values are converted with Convert.ChangeType. If conversion fails, a new
        /// Exception naming the value and the target type is thrown in place of the original one.
        /// </summary>
        private static T ConvertToType<T>(object value) {
            try {
                return (T)Convert.ChangeType(value, typeof(T));
            } catch {
                throw new Exception(string.Format("Cannot convert value [{0}] to type [{1}].", value, typeof(T).Name));
            }
        }
    }
}
