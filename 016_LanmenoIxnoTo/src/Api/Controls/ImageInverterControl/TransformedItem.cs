/*
 * Derives new control templates from one source template by text substitution. The template is
 * serialised to XAML once, each Fill and Stroke attribute value that is a hex colour is rewritten,
 * and the result is parsed back into a new ControlTemplate. There are three variants: per-channel
 * inversion, built lazily once; a single display colour; and a single custom colour for the
 * inverted state. The last two are cached per #RRGGBB value, and values that are not hex colours,
 * such as brush references, pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MediaColor = System.Windows.Media.Color;

using static System.Windows.Markup.XamlReader;
using static System.Windows.Markup.XamlWriter;

namespace Lanmeno.IxnoTo.Api.Controls.ImageInverterControl
{
    internal class TransformedItem
    {
        /// <summary>
        /// Built on first use and shared by all the variants, so the template is serialised at most
        /// once.
        /// </summary>
        private Lazy<string> templateText;
        private Lazy<ControlTemplate> invertedTemplate;
        private Dictionary<string, ControlTemplate> displayColourTemplates;
        private Dictionary<string, ControlTemplate> customInvertedTemplates;
        /// <summary>
        /// Captures the text between the quotes of a Fill or Stroke attribute. The lookbehind needs
        /// a non-word character before the name, so an attribute such as BorderFill is not matched;
        /// case is ignored.
        /// </summary>
        private static Regex fillRegex = new Regex(@"(?<=[^\w]Fill=""|[^\w]Stroke="")(.*?)(?=\"")", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A hex colour value; other values, such as {x:Null} for an absent fill, are kept as they are.
        /// </summary>
        private static Regex hexColourRegex = new Regex(@"^#([0-9A-Fa-f]{3}|[0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$", RegexOptions.Compiled);

        public TransformedItem(ControlTemplate template)
        {
            // Stored as the key that TransformedItems uses to find this item.
            TemplateHashCode = template.GetHashCode();
            displayColourTemplates = new Dictionary<string, ControlTemplate>();
            customInvertedTemplates = new Dictionary<string, ControlTemplate>();
            templateText = new Lazy<string>(() => Save(template));
            // Each matched hex colour is inverted per channel, and alpha is dropped; other values
            // are kept as they are. For example, #FF336699 becomes #CC9966.
            invertedTemplate = new Lazy<ControlTemplate>(() => Parse(fillRegex.Replace(TemplateText, (match) => hexColourRegex.IsMatch(match.Value) ? InvertColor(match.Value) : match.Value)) as ControlTemplate);
        }

        public int TemplateHashCode { get; }

        public string TemplateText => templateText.Value;

        public ControlTemplate InvertedTemplate => invertedTemplate.Value;

        public ControlTemplate DisplayColourTemplate(MediaColor displayColour)
        {
            string colourHex = HexConverter(displayColour);
            if (!displayColourTemplates.ContainsKey(colourHex))
            {
                // Every coloured fill and stroke gets the same colour. Results are cached by
                // #RRGGBB, so colours that differ only in alpha share one entry.
                string newTemplateText = fillRegex.Replace(TemplateText, (match) => hexColourRegex.IsMatch(match.Value) ? HexConverter(displayColour) : match.Value);
                displayColourTemplates.Add(colourHex, Parse(newTemplateText) as ControlTemplate);
            }

            return displayColourTemplates[colourHex];
        }

        public ControlTemplate CustomInvertedTemplate(MediaColor customInvertedColour)
        {
            string hexColour = HexConverter(customInvertedColour);
            if (!customInvertedTemplates.ContainsKey(hexColour))
            {
                // The same substitution as DisplayColourTemplate, kept in a cache separate from
                // the display-colour templates.
                string newTemplateText = fillRegex.Replace(TemplateText, (match) => hexColourRegex.IsMatch(match.Value) ? hexColour : match.Value);
                customInvertedTemplates.Add(hexColour, Parse(newTemplateText) as ControlTemplate);
            }

            return customInvertedTemplates[hexColour];
        }

        /// <summary>
        /// Accepts #RGB, #RRGGBB or #AARRGGBB, as hexColourRegex guarantees at its callers. The
        /// alpha pair is cut off and each short digit is doubled, so #3A9 gives 33, AA and 99; any
        /// other length yields black.
        /// </summary>
        private static MediaColor HexToColor(string hexColor)
        {
            if (hexColor.IndexOf('#') != -1)
                hexColor = hexColor.Replace("#", "");

            byte r = 0;
            byte g = 0;
            byte b = 0;

            if (hexColor.Length == 8)
                hexColor = hexColor.Substring(2);

            if (hexColor.Length == 6)
            {
                r = byte.Parse(hexColor.Substring(0, 2), NumberStyles.AllowHexSpecifier);
                g = byte.Parse(hexColor.Substring(2,2), NumberStyles.AllowHexSpecifier);
                b = byte.Parse(hexColor.Substring(4,2), NumberStyles.AllowHexSpecifier);
            }
            else if (hexColor.Length == 3)
            {
                r = byte.Parse(hexColor[0].ToString() + hexColor[0].ToString(), NumberStyles.AllowHexSpecifier);
                g = byte.Parse(hexColor[1].ToString() + hexColor[1].ToString(), NumberStyles.AllowHexSpecifier);
                b = byte.Parse(hexColor[2].ToString() + hexColor[2].ToString(), NumberStyles.AllowHexSpecifier);
            }
            return MediaColor.FromRgb(r, g, b);
        }

        private static string InvertColor(string value)
        {
            MediaColor invertedColor = HexToColor(value);
            // Takes the bitwise complement of each channel; for example, #F0A reads as FF, 00, AA
            // and becomes #00FF55.
            return HexConverter(MediaColor.FromRgb((byte)~invertedColor.R, (byte)~invertedColor.G, (byte)~invertedColor.B));
        }

        private static string HexConverter(MediaColor color)
        {
            // Writes uppercase #RRGGBB with no alpha, so every written colour parses as fully
            // opaque.
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}
