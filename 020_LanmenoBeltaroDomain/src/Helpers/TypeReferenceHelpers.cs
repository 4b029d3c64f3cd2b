namespace Lanmeno.Beltaro.Domain.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Lanmeno.Beltaro.Domain.Extensions;
	using Lanmeno.Beltaro.Plugin.Common;
	using Lanmeno.Beltaro.Plugin.Common.Types;

	/// <summary>
	/// Extension helpers for type references.
	/// </summary>
	public static class TypeReferenceHelpers
	{
		/// <summary>
		/// The date format used when parsing dates.
		/// </summary>
		public const string dateFormat = "yyyy/MM/dd HH:mm:ss.fff";

		#region Public methods

		/// <summary>
		/// Converts a value to value/JSON/XML of the specified type.
		/// </summary>
		/// <param name="reference">The type reference.</param>
		/// <param name="name">The name of the value being converted.</param>
		/// <param name="value">The value to convert.</param>
		/// <returns>The converted value.</returns>
		public static object ConvertValueToType(this ITypeReference reference, string name, object value, bool throwOnError = false)
		{
			// Expressions lazy eval to their type
			if (value is IExpression)
			{
				// The expression is returned untouched so that it is evaluated later; conversion
				// would otherwise turn it into a string or a default.
				return value;
			}
			// Order matters here: a compiled byte element type inside an enumerable is tested
			// before the custom/generated branch, so byte lists become Base-64 decoded arrays
			// rather than JSON lists.
			if (reference.IsCompiled)
			{
				return ConvertValueToCompiledType(reference as CompiledTypeReference, name, value, throwOnError);
			}
			else if (reference.IsEnumerable && reference.GetEnumerableContentType().IsCompiled && reference.GetEnumerableContentType().GetUnderlyingType() == typeof(byte))
			{
				// A null value becomes an empty string, which decodes to an empty array rather
				// than failing.
				return ConvertToByteArray(value == null ? string.Empty : value.ToString(), name, throwOnError);
			}
			else if (reference is CustomTypeReference || reference.IsGenerated)
			{
				// Null and empty input both reach the helper as an empty string and come back as
				// null.
				return ConvertToCustomObjectOrList(name, value == null ? string.Empty : value.ToString(), reference);
			}
			// Any other reference kind passes the value through unconverted.
			return value;
		}

		/// <summary>
		/// Validates whether a value can be set on a type.
		/// </summary>
		/// <param name="reference">The type reference.</param>
		/// <param name="value">The value to convert.</param>
		public static void ValidateValue(this ITypeReference reference, object value)
		{
			// Expressions lazy eval to their type
			if (value is IExpression)
			{
				// Expressions are not validated here because their type is only known once they
				// are evaluated.
				return;
			}
			if (reference.IsCompiled)
			{
				ValidateCompiledValue(reference as CompiledTypeReference, value);
			}
			else
			{
				ValidateComplexValue(reference, value);
			}
		}

		/// <summary>
		/// Checks if this is a string.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns>True if this is a string.</returns>
		public static bool IsStringType(this ITypeReference reference)
		{
			// Null-safe: a null reference gives false rather than throwing.
			return reference != null && reference.IsCompiled && reference.GetUnderlyingType() == typeof(string);
		}

		/// <summary>
		/// Gets the default value for a type.
		/// </summary>
		/// <param name="reference">The reference.</param>
		/// <returns>The default value.</returns>
		public static object GetDefaultValue(this ITypeReference reference)
		{
			if (reference != null && reference.IsCompiled)
			{
				Type underlyingType = reference.GetUnderlyingType();
				if (underlyingType == typeof(string))
				{
					// Strings default to empty rather than null, matching GetDefault below.
					return string.Empty;
				}
				if (underlyingType.IsValueType)
				{
					// Value types get their zero value, for example 0 for int or DateTime.MinValue
					// for DateTime.
					return Activator.CreateInstance(underlyingType);
				}
			}
			return null;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Converts a value to value/JSON/XML of the specified compiled type.
		/// </summary>
		/// <param name="reference">The type reference.</param>
		/// <param name="name">The name of the value being converted.</param>
		/// <param name="value">The value to convert.</param>
		/// <returns>The converted value.</returns>
		private static object ConvertValueToCompiledType(CompiledTypeReference reference, string name, object value, bool throwOnError)
		{
			var compiledType = reference.GetUnderlyingType();
			// Handle byte[] to string
			if (compiledType == typeof(string) && value is List<byte>)
			{
				// A byte list assigned to a string parameter is stored as Base-64 text, the same
				// encoding ConvertToByteArray decodes.
				return Convert.ToBase64String((value as List<byte>).ToArray());
			}
			// Handle null
			if (value == null && IsPrimitiveType(compiledType))
			{
				// Null into a primitive, decimal or DateTime either throws or falls back to the
				// type default, for example 0 for int.
				if (throwOnError)
				{
					throw new Exception("Cannot assign null to a primitive type.");
				}
				return GetDefault(compiledType);
			}
			// Handle mismatched types
			if (value != null && !value.GetType().IsImplicitlyCastableTo(compiledType))
			{
				// A TypeReference target accepts only a TypeReference; there is no conversion path
				// for it.
				if (compiledType == typeof(TypeReference) && !(value is TypeReference))
				{
					throw new Exception(string.Format("Compiled type [{0}] value must be a [{0}].", typeof(TypeReference).Name));
				}
				else if (compiledType != typeof(TypeReference))
				{
					return ConvertToCompiledType(compiledType, value, name, throwOnError);
				}
			}
			// Values already implicitly castable, and nulls for non-primitive types, are returned
			// as they are.
			return value;
		}

		/// <summary>
		/// Validates a value on a compiled type.
		/// </summary>
		/// <exception cref="System.Exception">If the value is invalid.</exception>
		/// <param name="reference">The type reference.</param>
		/// <param name="value">The value to convert.</param>
		private static void ValidateCompiledValue(CompiledTypeReference reference, object value)
		{
			var compiledType = reference.GetUnderlyingType();
			// Handle null
			if (value == null && IsPrimitiveType(compiledType))
			{
				// Unlike conversion, validation always rejects null for primitive types instead of
				// substituting a default.
				throw new Exception(string.Format("Cannot assign null to type [{0}].", compiledType.Name));
			}
			// Handle mismatched types
			if (value != null && !value.GetType().IsImplicitlyCastableTo(compiledType))
			{
				if (compiledType == typeof(TypeReference) && !(value is TypeReference))
				{
					throw new Exception(string.Format("Compiled type [{0}] value must be a [{0}].", typeof(TypeReference).Name));
				}
				else if (compiledType != typeof(TypeReference))
				{
					// The converted result is discarded; this call only proves the conversion
					// succeeds or throws.
					TryConvertToType(compiledType, value);
				}
			}
		}

		/// <summary>
		/// Validates a value on a complex type.
		/// </summary>
		/// <exception cref="System.Exception">If the value is invalid.</exception>
		/// <param name="reference">The type reference.</param>
		/// <param name="value">The value to convert.</param>
		private static void ValidateComplexValue(ITypeReference reference, object value)
		{
			// Handle null
			if (value == null)
			{
				// Null is accepted for complex types; conversion turns it into null.
				return;
			}
			// Valid string is JSON or XML and then the list / object value must conform to the defined JSON/XML definition, otherwise its an exception
			else if (value is string)
			{
				var valueString = value as string;
				if (string.IsNullOrEmpty(valueString))
				{
					// An empty string is accepted because conversion treats it the same as null.
					return;
				}
				if (!valueString.IsJSON() && !valueString.IsXML())
				{
					throw new Exception(string.Format("Cannot convert [{0}] to JSON or XML.", valueString));
				}
			}
			// Handle mismatched types
			else
			{
				// Only strings are allowed; an already-built object or list is rejected here.
				throw new Exception("Can only assign a JSON or XML string to a complex value.");
			}
		}

		/// <summary>
		/// Tries to convert a value to a destination type.
		/// </summary>
		/// <exception cref="System.Exception">If the value cannot be converted.</exception>
		/// <param name="destinationType">The destination type.</param>
		/// <param name="value">The value to convert.</param>
		private static void TryConvertToType(Type destinationType, object value)
		{
			try
			{
				Convert.ChangeType(value, destinationType);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("Cannot convert value [{0}] to type [{1}].", value, destinationType.Name), ex);
			}
		}

		/// <summary>
		/// Converts a value to the specified destination type.
		/// </summary>
		/// <param name="destinationType">The destination type.</param>
		/// <param name="value">The value to convert.</param>
		/// <param name="name">The name used if converting throws an exception.</param>
		/// <param name="throwOnError">If this is true, an exception that might be thrown while converting will be thrown by this method. If this is false, the type default will be returned instead.</param>
		/// <returns>The converted value.</returns>
		private static object ConvertToCompiledType(Type destinationType, object value, string name, bool throwOnError)
		{
			if (destinationType == typeof(DateTime))
			{
				// DateTime is handled before the generic paths so the fixed fallback format in
				// dateFormat is tried.
				return ConvertToDateTime(value.ToString(), dateFormat, name, throwOnError);
			}
			// Each stage is tried in turn: destination converter, source converter, JSON, XML,
			// then Convert.ChangeType; the first that succeeds wins.
			if (Type.GetTypeCode(destinationType) == TypeCode.Object)
			{
				var converter = TypeDescriptor.GetConverter(destinationType);
				if (converter != null && converter.CanConvertFrom(value.GetType()))
				{
					return converter.ConvertFrom(value);
				}
			}
			if (Type.GetTypeCode(value.GetType()) == TypeCode.Object)
			{
				var converter = TypeDescriptor.GetConverter(value.GetType());
				if (converter != null && converter.CanConvertTo(destinationType))
				{
					return converter.ConvertTo(value, destinationType);
				}
			}
			// Non-string values give an empty string here, which fails both the JSON and XML
			// checks and falls through to ChangeType.
			string trimmedString = (value as string ?? string.Empty).Trim();
			if (trimmedString.IsJSON())
			{
				try
				{
					// Deserialization failures are swallowed so the XML and ChangeType stages
					// still get a chance.
					return JsonConvert.DeserializeObject(trimmedString, destinationType);
				}
				catch { }
			}
			if (trimmedString.IsXML())
			{
				try
				{
					using (var stringReader = new StringReader(trimmedString))
					{
						return new XmlSerializer(destinationType).Deserialize(stringReader);
					}
				}
				catch { }
			}
			try
			{
				return Convert.ChangeType(value, destinationType);
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new Exception(string.Format("Cannot convert [{0}] value [{1}] to type [{2}].", name, value, destinationType.Name), ex);
				}
				// Without throwOnError the failure is silent and the type default is returned, for
				// example 0 for an unparseable int.
				return GetDefault(destinationType);
			}
		}

		/// <summary>
		/// Converts a value to a datetime using the specified format and throws an exception if it cannot be parsed.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="format">The format.</param>
		/// <param name="name">The name.</param>
		/// <param name="throwOnError">If this is true, an exception that might be thrown while converting will be thrown by this method. If this is false, the type default will be returned instead.</param>
		/// <returns>The DateTime.</returns>
		private static DateTime ConvertToDateTime(string value, string format, string name, bool throwOnError)
		{
			DateTime dateTime;
			//Try some standard formatting first
			if (DateTime.TryParse(value, out dateTime))
			{
				return dateTime;
			}
			//Work our way through formats from big to small
			var originalFormat = format;
			// The format is shortened one character at a time, so "2020/01/02 10:30" matches once
			// the format is cut to "yyyy/MM/dd HH:mm". Trailing separators are also tried as
			// formats along the way.
			while (format.Length > 0)
			{
				if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
				{
					return dateTime;
				}
				// The loop ends when the format is empty, at most dateFormat.Length attempts.
				format = format.Substring(0, format.Length - 1);
			}
			// Couldn't parse
			if (throwOnError)
			{
				throw new Exception(string.Format("Cannot convert [{0}] value [{1}] to a datetime using format [{2}]", name, value, originalFormat));
			}
			return (DateTime)GetDefault(typeof(DateTime));
		}

		/// <summary>
		/// Converts the string (Base-64) to an array of bytes.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="name"></param>
		/// <param name="throwOnError"></param>
		/// <returns></returns>
		private static byte[] ConvertToByteArray(string value, string name, bool throwOnError)
		{
			try
			{
				return Convert.FromBase64String(value);
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new Exception(string.Format("Cannot convert [{0}] value [{1}] to type [{2}].", name, value, "byte[]"), ex);
				}
				// On failure without throwOnError an empty array is returned, not null.
				return new byte[0];
			}
		}

		/// <summary>
		/// Determines whether [is primitive type] [the specified type].
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>
		///   <c>true</c> if [is primitive type] [the specified type]; otherwise, <c>false</c>.
		/// </returns>
		private static bool IsPrimitiveType(Type type)
		{
			// Decimal and DateTime are not CLR primitives but are treated as non-nullable values
			// here.
			return type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime);
		}

		/// <summary>
		/// Gets the default value for the specified type.
		/// </summary>
		/// <param name="type">The type to get the default value for.</param>
		/// <returns>The default value.</returns>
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

		/// <summary>
		/// Converts a string value to a custom object or list using the specified type reference.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The value.</param>
		/// <param name="reference">The reference.</param>
		/// <returns>The custom object or list.</returns>
		private static object ConvertToCustomObjectOrList(string name, string value, ITypeReference reference)
		{
			if (string.IsNullOrEmpty(value))
			{
				// Both null and empty input map to null, so no empty object or list is created.
				return null;
			}
			if (value.IsJSON())
			{
				return CreateValueFromJSON((JToken)JsonConvert.DeserializeObject(value), name, reference);
			}
			else if (value.IsXML())
			{
				// XML is not checked against the type reference's properties; only JSON values are
				// shaped per property.
				return DynamicXml.Parse(value);
			}
			else
			{
				throw new Exception(string.Format("Value [{0}] must be JSON or XML.", value));
			}
		}

		/// <summary>
		/// If the string is JSON.
		/// Based on http://stackoverflow.com/a/1571313
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>True if the string is JSON.</returns>
		private static bool IsJSON(this string value)
		{
			try
			{
				// Empty or not a JSON object starting with [ or {
				if (string.IsNullOrEmpty(value) || !(value.StartsWith("{") || value.StartsWith("[")))
				{
					return false;
				}
				// Parsing is only for validation; the token is discarded and the caller parses
				// again.
				JToken.Parse(value);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// If the string is XML.
		/// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>True if the string is XML.</returns>
		private static bool IsXML(this string value)
		{
			try
			{
				// Empty or not an XML object starting with <
				if (string.IsNullOrEmpty(value) || !value.StartsWith("<"))
				{
					return false;
				}
				// Only a single well-formed root element counts as XML.
				System.Xml.Linq.XElement.Parse(value);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Deserializes JSON text into an object/list based on the specified type reference.
		/// </summary>
		/// <exception cref="System.Exception">If deserialization fails.</exception>
		/// <param name="jsonData">The JSON data.</param>
		/// <param name="name">The name of the parameter being deserialized.</param>
		/// <param name="reference">The reference type.</param>
		/// <returns>The deserialized JSON.</returns>
		private static object CreateValueFromJSON(JToken jsonData, string name, ITypeReference reference)
		{
			if (reference.IsList)
			{
				return CreateValueFromJSONForList(jsonData, name, reference);
			}
			if (reference is CustomTypeReference || reference.IsGenerated)
			{
				return CreateValueFromJSONForObject(jsonData, name, reference);
			}
			// Only lists, custom types and generated types are valid here.
			throw new Exception(string.Format("Type [{0}] is not valid list or object", name));
		}

		/// <summary>
		/// Deserializes JSON text into a list based on the specified type reference.
		/// </summary>
		/// <exception cref="System.Exception">If deserialization fails.</exception>
		/// <param name="jsonData">The JSON data.</param>
		/// <param name="name">The name of the list being deserialized.</param>
		/// <param name="listTypeReference">The list type reference.</param>
		/// <returns>The deserialized list.</returns>
		private static object CreateValueFromJSONForList(JToken jsonData, string name, ITypeReference listTypeReference)
		{
			if (jsonData == null)
			{
				return null;
			}
			if (jsonData.Type != JTokenType.Array)
			{
				throw new Exception(string.Format("Cannot assign a simple type to list [{0}].", name));
			}
			// The list holds loosely typed values: records become dictionaries and simple items
			// become converted values.
			var listValues = new List<object>((jsonData as JArray).Count);
			foreach (JToken jsonItem in jsonData as JArray)
			{
				// Each element recurses, so nested lists of records are built depth-first.
				if (listTypeReference.GetEnumerableContentType() is CustomTypeReference || listTypeReference.GetEnumerableContentType().IsGenerated)
				{
					listValues.Add(CreateValueFromJSON(jsonItem, name, listTypeReference.GetEnumerableContentType()));
				}
				else
				{
					listValues.Add(GetValueFromJSONForSimpleType(jsonItem, name, listTypeReference.GetEnumerableContentType()));
				}
			}
			return listValues;
		}

		/// <summary>
		/// Deserializes JSON text into an object based on the specified type reference.
		/// </summary>
		/// <exception cref="System.Exception">If deserialization fails.</exception>
		/// <param name="jsonData">The JSON data.</param>
		/// <param name="name">The name of the list being deserialized.</param>
		/// <param name="customTypeReference">The object type reference.</param>
		/// <returns>The deserialized object.</returns>
		private static object CreateValueFromJSONForObject(JToken jsonData, string name, ITypeReference customTypeReference)
		{
			if (jsonData == null)
			{
				return null;
			}
			if (jsonData.Type != JTokenType.Object)
			{
				throw new Exception(string.Format("Cannot assign a simple type to record [{0}].", name));
			}
			var objectValue = new Dictionary<string, object>();
			// Only declared properties are read; extra JSON members are ignored and missing ones
			// become null.
			foreach (var value in GetValuesFromJSON(jsonData, customTypeReference.GetProperties()))
			{
				// Add throws if two declared properties share a name.
				objectValue.Add(value.Key, value.Value);
			}
			return objectValue;
		}

		/// <summary>
		/// Gets a values from JSON based on the defined data type.
		/// </summary>
		/// <exception cref="System.Exception">If deserialization fails.</exception>
		/// <param name="objectData">The object data.</param>
		/// <param name="properties">The properties to extract from the object data.</param>
		/// <returns>The keyed object values.</returns>
		private static IEnumerable<KeyValuePair<string, object>> GetValuesFromJSON(JToken objectData, IEnumerable<ITypeProperty> properties)
		{
			foreach (var customProperty in properties)
			{
				if (customProperty.TypeReference is CustomTypeReference || customProperty.TypeReference.IsGenerated)
				{
					// A missing member yields a null token, which the nested helpers turn into
					// null.
					yield return new KeyValuePair<string, object>(customProperty.Name, CreateValueFromJSON(objectData[customProperty.Name], customProperty.Name, customProperty.TypeReference));
				}
				else
				{
					yield return new KeyValuePair<string, object>(customProperty.Name, GetValueFromJSONForSimpleType(objectData[customProperty.Name], customProperty.Name, customProperty.TypeReference));
				}
			}
		}

		/// <summary>
		/// Gets a value from JSON for a simple type.
		/// </summary>
		/// <exception cref="System.Exception">If deserialization fails.</exception>
		/// <param name="jsonData">The JSON data.</param>
		/// <param name="name">The name of the value being deserialized.</param>
		/// <param name="typeReference">The type reference.</param>
		/// <returns>The deserialize simple type value.</returns>
		private static object GetValueFromJSONForSimpleType(JToken jsonData, string name, ITypeReference typeReference)
		{
			if (jsonData == null)
			{
				return null;
			}
			// Check that the JSON token is a simple one
			if (!(jsonData is JValue))
			{
				throw new Exception(string.Format("Cannot assign a complex type to [{0}].", name));
			}
			try
			{
				return ConvertJValue(jsonData as JValue, typeReference);
			}
			catch
			{
				// The inner exception is dropped; only the token text and type reference are
				// reported.
				throw new Exception(string.Format("Cannot convert [{0}] to type [{1}].", jsonData, typeReference));
			}
		}

		/// <summary>
		/// Converts a JSON value to the specified compiled type.
		/// </summary>
		/// <exception cref="System.Exception">If the value cannot be converted.</exception>
		/// <param name="value">The value.</param>
		/// <param name="hostParameter">The host parameter.</param>
		/// <returns>The converted value.</returns>
		private static object ConvertJValue(JValue value, ITypeReference hostParameter)
		{
			var type = hostParameter.GetUnderlyingType();
			if (type == typeof(object))
			{
				// Object targets keep the raw JValue, not its unwrapped value.
				return value;
			}
			if (type == typeof(string))
			{
				return (string)value;
			}
			if (type == typeof(int) || type == typeof(long) || type == typeof(short))
			{
				// Int, long and short all come back as long, so callers must not expect the
				// declared width; for example a short 5 is returned as 5L.
				return Convert.ToInt64(value.Value);
			}
			if (type == typeof(double))
			{
				return Convert.ToDouble(value.Value);
			}
			if (type == typeof(decimal))
			{
				return Convert.ToDecimal(value.Value);
			}
			if (type == typeof(bool))
			{
				return Convert.ToBoolean(value.Value);
			}
			if (type == typeof(byte[]))
			{
				return Convert.FromBase64String((string)value);
			}
			if (type == typeof(DateTime))
			{
				// JSON date tokens are returned as they are; date text is parsed by DateTime.Parse
				// with the current culture, not with dateFormat.
				if (value.Value is DateTime)
				{
					return (DateTime)value.Value;
				}
				return DateTime.Parse((string)value);
			}
			throw new Exception(string.Format("Cannot convert JValue [{0}] to type [{1}].", value.Value, type));
		}

		#endregion
	}
}
