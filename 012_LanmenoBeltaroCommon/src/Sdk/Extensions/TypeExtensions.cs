/*
 * Extension methods that classify types and coerce arbitrary values to a target type. ConvertValue
 * is the entry point: it handles Base-64 byte cases and null first, returns the value unchanged
 * when it already casts implicitly, and otherwise hands off to ConvertValueToType.
 * ConvertValueToType tries type converters, JSON, XML and finally Convert.ChangeType, in that
 * order. IsCastableTo falls back to Roslyn, compiling a tiny program with one local of each type
 * and classifying the conversion between them. Each result is cached per pair of full type names
 * in a static set guarded by lockObject.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Helpers;
using Lanmeno.Beltaro.Plugin.Common.Types;

namespace Lanmeno.Beltaro.Common.SDK.Extensions
{
    public static partial class TypeExtensions
    {
        /// <summary>
        /// Cache entry for one from/to pair; it does not override equality, so the HashSet compares
        /// by reference and lookups rely on the name-matching scan below.
        /// </summary>
        private class ConversionInfo
        {
            public string FromFullName { get; set; }
            public string ToFullName { get; set; }
            public Conversion Conversion { get; set; }
        }

        /// <summary>
        /// Date values are parsed with this exact layout, trimmed from the end, so a value with no
        /// time part can still match once the format is cut back to "yyyy/MM/dd".
        /// </summary>
        private const string defaultDateFormat = "yyyy/MM/dd HH:mm:ss.fff";

        /// <summary>
        /// Shared by all threads and only read or written while holding lockObject; entries are
        /// never removed.
        /// </summary>
        private static HashSet<ConversionInfo> cachedConversions = new HashSet<ConversionInfo>();
        private static object lockObject = new object();

        /// <summary>
        /// Null gives false; any type not in the excluded list counts as complex, including user
        /// structs and collections such as List&lt;int&gt;.
        /// </summary>
        public static bool IsComplexType(this Type type)
        {
            return type != null
                && !type.IsPrimitive
                && !type.IsEnum
                && type != typeof(decimal)
                && type != typeof(string)
                && type != typeof(DateTime)
                && type != typeof(DateTimeOffset)
                && type != typeof(object)
                && type != typeof(Guid)
                && !type.IsNullableType();
        }

        public static bool IsNullableType(this Type type)
        {
            Type underlyingType;
            return type.IsNullableType(out underlyingType);
        }

        /// <summary>
        /// Only a closed Nullable&lt;T&gt; sets underlyingType, e.g. int? gives true with int,
        /// while int, string or null give false with null.
        /// </summary>
        public static bool IsNullableType(this Type type, out Type underlyingType)
        {
            underlyingType = null;
            if (type == null) return false;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                underlyingType = type.GetGenericArguments()[0];
            }
            return underlyingType != null;
        }

        /// <summary>
        /// Only the TypeConverterAttribute (including inherited ones) is consulted; an unresolvable
        /// converter type name makes Type.GetType throw instead of returning false.
        /// </summary>
        public static bool HasTypeConverter(this Type type, out TypeConverter typeConverter)
        {
            typeConverter = null;

            // Try using the type converter attribute.
            var typeConverterAttribute = type.GetCustomAttribute<TypeConverterAttribute>(true);
            if (typeConverterAttribute != null)
            {
                typeConverter = (TypeConverter)Activator.CreateInstance(
                    Type.GetType(typeConverterAttribute.ConverterTypeName, true)
                );
            }

            return typeConverter != null;
        }

        public static bool AllowNullValue(this Type type)
        {
            return !type.IsValueType || type.IsNullableType();
        }

        /// <summary>
        /// String is special-cased to an empty string rather than null; other value types get a new
        /// default instance, e.g. 0 for int.
        /// </summary>
        public static object GetDefaultValue(this Type type)
        {
            if (type == typeof(string)) return string.Empty;
            if (type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }

        /// <summary>
        /// The order matters: byte sequences become Base-64 text for a string target, and a target
        /// of exactly IEnumerable&lt;byte&gt; is decoded from Base-64 before any null or cast
        /// check.
        /// </summary>
        public static object ConvertValue(this Type type, string name, object value, bool throwOnError = true)
        {
            if (type == typeof(string) && value is IEnumerable<byte>)
                return Convert.ToBase64String((value as IEnumerable<byte>).ToArray());

            if (type == typeof(IEnumerable<byte>))
                return ConvertToByteArray(name, value, throwOnError);

            // Null is only rejected for non-nullable value types; with throwOnError off the type's
            // default comes back instead.
            if (value == null && !type.AllowNullValue())
            {
                if (throwOnError)
                    throw new Exception("Type [" + type.FullName + "] does not allow null values.");
                else
                    return type.GetDefaultValue();
            }

            // An implicitly castable value is returned as is, e.g. a boxed int passed for long
            // comes back as that same boxed int, not a long.
            if (value != null && !value.GetType().IsImplicitlyCastableTo(type))
            {
                // TypeReference targets get no conversion at all: a non-TypeReference value throws
                // here, even when throwOnError is false.
                if (type == typeof(TypeReference) && !(value is TypeReference))
                    throw new Exception(string.Format("Compiled type [{0}] value must be a [{0}].", typeof(TypeReference).Name));

                if (type != typeof(TypeReference))
                    return ConvertValueToType(type, name, value, throwOnError);
            }

            return value;
        }

        public static bool IsImplicitlyCastableTo(this Type from, Type to)
        {
            bool imp;
            return from.IsCastableTo(to, out imp) && imp;
        }

        /// <summary>
        /// Reflection assignability (same type, base class, interface) counts as implicit.
        /// Otherwise the Roslyn classification is accepted only for numeric or nullable
        /// conversions, e.g. int to double gives true and implicit, while double to int gives true
        /// but not implicit. User-defined operators and other conversion kinds give false.
        /// </summary>
        public static bool IsCastableTo(this Type from, Type to, out bool @implicit)
        {
            if (from == null) throw new ArgumentNullException("from");
            if (to == null) throw new ArgumentNullException("to");

            // Is there an inheritance relationship between the two types
            if (to.IsAssignableFrom(from))
            {
                @implicit = true;
                return true;
            }

            // Otherwise try getting the type conversion
            @implicit = false;
            var conversionInfo = GetConversionInfo(from, to);
            if (conversionInfo == null)
                return false;

            var conversion = conversionInfo.Conversion;
            if (conversion.Exists && (conversion.IsNumeric || conversion.IsNullable) && (conversion.IsExplicit || conversion.IsImplicit))
            {
                @implicit = conversion.IsImplicit;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Renders the type as C# source text through the CodeDom C# generator; the text feeds
        /// GetConversion's generated program and the error messages.
        /// </summary>
        public static string GetCodeName(this Type type)
        {
            using (var codeProvider = CodeDomProvider.CreateProvider("C#"))
            {
                var typeReferenceExpression = new CodeTypeReferenceExpression(new CodeTypeReference(type));

                using (var writer = new StringWriter())
                {
                    codeProvider.GenerateCodeFromExpression(typeReferenceExpression, writer, new CodeGeneratorOptions());
                    return writer.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// Reached only with a non-null value that is not implicitly castable. DateTime targets use
        /// the date parser on value.ToString(); every other target goes through the strategies
        /// below until one returns.
        /// </summary>
        private static object ConvertValueToType(Type destinationType, string name, object value, bool throwOnError)
        {
            if (destinationType == typeof(DateTime))
            {
                return ConvertToDateTime(name, value.ToString(), throwOnError);
            }

            TypeConverter converter;

            // Try converting from the destination type.
            if (Type.GetTypeCode(destinationType) == TypeCode.Object)
            {
                converter = TypeDescriptor.GetConverter(destinationType);
                if (converter != null && converter.CanConvertFrom(value.GetType()))
                    return converter.ConvertFrom(value);
            }

            // Try converting to the destination type.
            if (Type.GetTypeCode(value.GetType()) == TypeCode.Object)
            {
                converter = TypeDescriptor.GetConverter(value.GetType());
                if (converter != null && converter.CanConvertTo(destinationType))
                    return converter.ConvertTo(value, destinationType);
            }

            // Only string values are tried as JSON or XML text; any other value is tested as an
            // empty string.
            var stringValue = ((value as string) ?? string.Empty).Trim();

            // Try deserializing with JSON.
            if (JsonHelpers.IsValidJson(stringValue))
            {
                // Deserialization errors are swallowed so the next strategy still runs.
                try
                {
                    return JsonConvert.DeserializeObject(stringValue, destinationType);
                }
                catch
                {
                }
            }

            // Try deserializing with XML.
            if (XmlHelpers.IsValidXml(stringValue))
            {
                try
                {
                    using (var reader = new StringReader(stringValue))
                    {
                        return new XmlSerializer(destinationType).Deserialize(reader);
                    }
                }
                catch
                {
                }
            }

            // Finally, try converting to the destination type using the framework Convert class.
            try
            {
                // Last resort; ChangeType needs the value to be IConvertible for a non-matching
                // target, and any failure either throws with the type's C# name or yields the
                // default.
                return Convert.ChangeType(value, destinationType);
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw new Exception(
                        $"Cannot convert [{name}] value [{value}] to type [{destinationType.GetCodeName()}].",
                        ex
                    );

                return destinationType.GetDefaultValue();
            }
        }

        /// <summary>
        /// Tries a culture-dependent TryParse first, then exact invariant parses with the format
        /// shortened by one character per pass until it is empty. E.g. the default format goes
        /// ".fff", ".ff", ".f", "." and so on, until "yyyy/MM/dd HH:mm" matches a value holding
        /// only hours and minutes.
        /// </summary>
        private static DateTime ConvertToDateTime(string name, string value, string format, bool throwOnError)
        {
            DateTime parsedDateTime;

            // Try parsing with no format first, to respect the user's regional settings
            if (DateTime.TryParse(value, out parsedDateTime))
                return parsedDateTime;

            var originalFormat = format;

            // Now try from our format string, chopping off the end, to allow for
            // dates given without time
            while (format.Length > 0)
            {
                if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTime))
                {
                    return parsedDateTime;
                }
                format = format.Substring(0, format.Length - 1);
            }

            if (throwOnError)
                throw new Exception("Cannot convert [" + name + "] value [" + value + "] to a datetime using format [" + originalFormat + "].");

            // This is default(DateTime), i.e. DateTime.MinValue.
            return (DateTime)GetDefaultValue(typeof(DateTime));
        }

        /// <summary>
        /// Converts a Base-64 value to an array of bytes. Without throwOnError a value that is not
        /// Base-64 gives an empty array.
        /// </summary>
        private static byte[] ConvertToByteArray(string name, object value, bool throwOnError)
        {
            try
            {
                return Convert.FromBase64String(value == null ? string.Empty : value.ToString());
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw new Exception("Cannot convert [" + name + "] value [" + value + "] to type [byte[]].", ex);

                return new byte[0];
            }
        }

        /// <summary>
        /// With throwOnError false the first call never throws (it returns the default), so the
        /// user-culture format is only tried when throwOnError is true.
        /// </summary>
        private static DateTime ConvertToDateTime(string name, string value, bool throwOnError)
        {
            // Try to convert to datetime using our default format string
            try
            {
                return ConvertToDateTime(name, value, defaultDateFormat, throwOnError);
            }
            catch
            {
                try
                {
                    // Try to convert to datetime using the Windows regional settings (user culture)
                    var userDateTimeFormat = UserCultureHelpers.UserCulture.DateTimeFormat.ShortDatePattern + " " + UserCultureHelpers.UserCulture.DateTimeFormat.LongTimePattern;
                    return ConvertToDateTime(name, value, userDateTimeFormat, throwOnError);
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The Roslyn work runs outside the lock, so two threads may classify the same pair;
        /// AddConversionInfo keeps only the first stored entry and both get it back.
        /// </summary>
        private static ConversionInfo GetConversionInfo(Type from, Type to)
        {
            // Try getting the conversion from the cache
            ConversionInfo conversionInfo;
            if (TryGetCachedConversionInfo(from, to, out conversionInfo))
                return conversionInfo;

            // Get the conversion through Roslyn
            var conversion = GetConversion(from, to);

            // Add the conversion to the cache
            return AddConversionInfo(from, to, conversion);
        }

        /// <summary>
        /// Builds a program that declares a local of each type, named via GetCodeName, and compiles
        /// it against only the core library assembly (the one holding object). It then reads the
        /// two locals' type symbols and asks the compilation to classify the conversion between
        /// them.
        /// </summary>
        private static Conversion GetConversion(Type from, Type to)
        {
            var syntaxTree = SyntaxFactory.ParseSyntaxTree(@"
class Program
{
	static void Main()
	{
		" + from.GetCodeName() + @" from;
		" + to.GetCodeName() + @" to;
	}
}");
            const string assemblyName = "Conversion";
            var compilation = CSharpCompilation.Create(assemblyName)
                .AddReferences(MetadataReference.CreateFromFile(typeof(object).Assembly.Location))
                .AddSyntaxTrees(syntaxTree);

            var model = compilation.GetSemanticModel(syntaxTree);

            // Declarators come in source order, so the first is the from local and the second the
            // to local.
            var variableDeclaratorSyntaxNodes = syntaxTree.GetRoot().DescendantNodes().OfType<VariableDeclaratorSyntax>();
            var fromType = ((ILocalSymbol)model.GetDeclaredSymbol(variableDeclaratorSyntaxNodes.First())).Type;
            var toType = ((ILocalSymbol)model.GetDeclaredSymbol(variableDeclaratorSyntaxNodes.Skip(1).First())).Type;

            return compilation.ClassifyConversion(fromType, toType);
        }

        /// <summary>
        /// Re-checks the cache under the lock before adding, which keeps one entry per pair so
        /// SingleOrDefault below cannot see duplicates.
        /// </summary>
        private static ConversionInfo AddConversionInfo(Type from, Type to, Conversion conversion)
        {
            lock (lockObject)
            {
                ConversionInfo cachedConversionInfo;
                if (TryGetCachedConversionInfoWithoutLock(from, to, out cachedConversionInfo))
                    return cachedConversionInfo;

                var conversionInfo = new ConversionInfo
                {
                    FromFullName = from.FullName,
                    ToFullName = to.FullName,
                    Conversion = conversion
                };

                cachedConversions.Add(conversionInfo);
                return conversionInfo;
            }
        }

        private static bool TryGetCachedConversionInfo(Type from, Type to, out ConversionInfo conversionInfo)
        {
            lock (lockObject)
            {
                return TryGetCachedConversionInfoWithoutLock(from, to, out conversionInfo);
            }
        }

        /// <summary>
        /// Callers must already hold lockObject; this is a linear scan matching both full names.
        /// </summary>
        private static bool TryGetCachedConversionInfoWithoutLock(Type from, Type to, out ConversionInfo conversionInfo)
        {
            conversionInfo = cachedConversions.SingleOrDefault(
                c => c.FromFullName == from.FullName && c.ToFullName == to.FullName
            );
            return conversionInfo != null;
        }
    }
}
