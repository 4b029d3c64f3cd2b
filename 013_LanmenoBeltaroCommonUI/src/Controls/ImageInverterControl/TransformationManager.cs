/*
 * Produces recoloured copies of a WPF ControlTemplate by serializing it to XAML text, rewriting
 * every Fill and Stroke attribute value, and parsing the text back into a new template.
 * TransformationManager keeps one TransformedItem per template in a static cache keyed by the
 * template's hash code. Each TransformedItem serializes its template at most once and shares that
 * text between the inverted variant and any number of single-colour variants. Results are cached,
 * so repeated requests return the same template instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Common.UI.Controls.ImageInverterControl {
	internal static class TransformationManager {

		/// <summary>
		/// Entries are only ever added, so each template's transformed variants live as long as the
		/// process.
		/// </summary>
		private static readonly TransformedItems cache;

		static TransformationManager() {
			cache = new TransformedItems();
        }

        public static ControlTemplate GetDisplayColourTemplate(ControlTemplate originalTemplate, Color displayColour) {
			return GetTransformedItem(originalTemplate).DisplayColourTemplate(displayColour);
        }

		public static ControlTemplate GetInvertedTemplate(ControlTemplate originalTemplate) {
			return GetTransformedItem(originalTemplate).InvertedTemplate;
		}

		/// <summary>
		/// Creating the item is cheap because its serialization and parsing are deferred until a
		/// template property or method is first used.
		/// </summary>
		private static TransformedItem GetTransformedItem(ControlTemplate originalTemplate) {
			int originalTemplateHashCode = originalTemplate.GetHashCode();
			if (!cache.Contains(originalTemplateHashCode)) {
				cache.Add(new TransformedItem(originalTemplate));
			}
			return cache[originalTemplateHashCode];
		}

	}

	internal class TransformedItem {

		private readonly Lazy<string> templateText;
		private readonly Lazy<ControlTemplate> invertedTemplate;
		private readonly Dictionary<string, ControlTemplate> displayColourTemplates;

		private static readonly Regex fillRegex;

		static TransformedItem() {
			// The lookbehind requires a non-word character before Fill or Stroke, so names such as
			// OpacityFill are skipped; the lazy group then captures the attribute value up to its
			// closing quote.
			fillRegex = new Regex("(?<=[^\\w]Fill=\"|[^\\w]Stroke=\")(.*?)(?=\\\")", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}

		public TransformedItem(ControlTemplate template) {
			TemplateHashCode = template.GetHashCode();
			displayColourTemplates = new Dictionary<string, ControlTemplate>();
			// The same serialized text feeds both the inverted template and every display-colour
			// template.
			templateText = new Lazy<string>(() => XamlWriter.Save(template));
			invertedTemplate = new Lazy<ControlTemplate>(() => XamlReader.Parse(fillRegex.Replace(TemplateText, match => InvertColor(match.Value))) as ControlTemplate);
		}

		public int TemplateHashCode { get; }

		public string TemplateText { get { return templateText.Value; } }

		public ControlTemplate InvertedTemplate { get { return invertedTemplate.Value; } }

		/// <summary>
		/// The key is built without alpha, so colours that differ only in alpha share one cached
		/// template, and every Fill and Stroke gets the same opaque colour.
		/// </summary>
		public ControlTemplate DisplayColourTemplate(Color displayColour) {
			string displayColourHexValue = HexConverter(displayColour);
			if (!displayColourTemplates.ContainsKey(displayColourHexValue)) {
				string newColourTemplateText = fillRegex.Replace(TemplateText, match => HexConverter(displayColour));
				displayColourTemplates.Add(displayColourHexValue, XamlReader.Parse(newColourTemplateText) as ControlTemplate);
			}
			return displayColourTemplates[displayColourHexValue];
		}

		private static Color HexToColor(string hexColor) {
			if (hexColor.IndexOf('#') != -1) {
				hexColor = hexColor.Replace("#", "");
			}
			byte red = 0;
			byte green = 0;
			byte blue = 0;
			// An eight-digit value is treated as ARGB and its alpha pair is dropped, e.g.
			// "#FF336699" becomes "336699".
			if (hexColor.Length == 8) {
				hexColor = hexColor.Substring(2);
			}
			if (hexColor.Length == 6) {
				red = byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				green = byte.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
				blue = byte.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			} else if (hexColor.Length == 3) {
				red = byte.Parse(hexColor[0].ToString() + hexColor[0].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
				green = byte.Parse(hexColor[1].ToString() + hexColor[1].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
				blue = byte.Parse(hexColor[2].ToString() + hexColor[2].ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
			}
			return Color.FromRgb(red, green, blue);
		}

		private static string InvertColor(string value) {
			Color color = HexToColor(value);
			// Each channel is bitwise complemented, e.g. "#336699" becomes "#CC9966"; alpha is not
			// kept.
			return HexConverter(Color.FromRgb((byte)~color.R, (byte)~color.G, (byte)~color.B));
		}

		private static string HexConverter(Color color) {
			return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}

	}

	internal class TransformedItems : KeyedCollection<int, TransformedItem> {

		/// <summary>
		/// Keyed by the same hash code TransformationManager looks up.
		/// </summary>
		protected override int GetKeyForItem(TransformedItem item) {
			return item.TemplateHashCode;
		}

	}

}
