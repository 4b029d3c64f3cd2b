using System;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common.CodeGeneration
{
	/// <summary>
	/// Turns values into C# source text for generated code.
	/// </summary>
	public static class CSharpUtilities
	{
		/// <summary>
		/// Returns the C# literal for a boolean value.
		/// </summary>
		/// <param name="value">The value.</param>
		public static string BoolAsString(bool value)
		{
			return value ? "true" : "false";
		}

		/// <summary>
		/// Returns the C# expression for an enum value, for example "System.DayOfWeek.Monday";
		/// combined flags are joined with "|".
		/// </summary>
		/// <param name="value">The enum value.</param>
		public static string EnumAsString(this object value)
		{
			if (value == null) { return "null"; }
			var typeName = value.GetType().FullName.Replace('+', '.');
			return string.Join(" | ", value.ToString().Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).Select(name => typeName + "." + name));
		}

		/// <summary>
		/// Returns the C# verbatim string literal for a string, or "null" for a null string.
		/// </summary>
		/// <param name="value">The string.</param>
		public static string ToVerbatimString(string value)
		{
			return value == null ? "null" : "@\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
