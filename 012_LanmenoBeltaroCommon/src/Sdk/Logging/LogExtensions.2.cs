/*
 * Formats arbitrary objects as short, readable strings for log messages. DisplayValue is the
 * public entry point, and the two GetDisplayValues helpers call back into it for each element, so
 * nested collections are formatted recursively. Any exception raised while formatting is turned
 * into a "Cannot display" string instead of being thrown.
 */
namespace Lanmeno.Beltaro.Common.SDK.Logging
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Xml.Serialization;

	public static class LogExtensions
	{
		public static string DisplayValue(this object value)
		{
			if (value == null)
			{
				return "<NULL>";
			}

			try
			{
				// The type tests run in a fixed order: strings are tested before IEnumerable
				// because a string is also a sequence of chars, and dictionaries and byte
				// sequences are tested before the general IEnumerable case so they get their own
				// formats.
				if (value is string)
				{
					return string.Format("\"{0}\"", value);
				}

				if (value is IDictionary)
				{
					// For a dictionary holding "a" → 1, this gives {"a":1}.
					return "{" + string.Join(", ", GetDisplayValues((IDictionary)value)) + "}";
				}

				if (value is IEnumerable<byte>)
				{
					// Byte sequences are summarised by their length, so a byte[4] gives "4 bytes"
					// rather than the byte values.
					return (value as IEnumerable<byte>).Count() + " bytes";
				}

				if (value is IEnumerable && !(value is string))
				{
					// For a list holding "x" and "y", this gives ["x", "y"]. string.Join
					// enumerates the lazy helper inside this try block, so an exception thrown by
					// an element is caught here.
					return "[" + string.Join(", ", GetDisplayValues((IEnumerable)value)) + "]";
				}

				var xmlTypeAttribute = value.GetType().GetCustomAttribute<XmlTypeAttribute>();

				if (xmlTypeAttribute != null)
				{
					// Public instance properties are gathered into a name-to-value dictionary and
					// formatted by the dictionary branch, with the XmlType name placed in front,
					// for example Person{"Name":"Ann"}.
					return xmlTypeAttribute.TypeName + DisplayValue(value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).ToDictionary(p => p.Name, p => p.GetValue(value)));
				}

				return value.ToString();
			}
			catch (Exception ex)
			{
				return string.Format("Cannot display: {0}.{1}{2}", value, Environment.NewLine, ex);
			}
		}

		private static IEnumerable<string> GetDisplayValues(IDictionary dictionary)
		{
			var iterator = dictionary.GetEnumerator();

			while (iterator.MoveNext())
			{
				yield return DisplayValue(iterator.Entry.Key) + ":" + DisplayValue(iterator.Entry.Value);
			}
		}

		private static IEnumerable<string> GetDisplayValues(IEnumerable list)
		{
			var iterator = list.GetEnumerator();

			while (iterator.MoveNext())
			{
				yield return DisplayValue(iterator.Current);
			}
		}
	}
}
