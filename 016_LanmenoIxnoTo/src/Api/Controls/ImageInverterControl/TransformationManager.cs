/*
 * Hands out recoloured and inverted variants of a control template. It builds each source
 * template's TransformedItem once and keeps it in a static cache that every control shares.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Api.Controls.ImageInverterControl
{
    internal static class TransformationManager
    {
        /// <summary>
        /// Entries are keyed by the source template's hash code and are never removed here.
        /// </summary>
        private static readonly TransformedItems cache = new TransformedItems();

        public static ControlTemplate GetDisplayColourTemplate(ControlTemplate originalTemplate, Color displayColour)
        {
            return GetTransformedItem(originalTemplate).DisplayColourTemplate(displayColour);
        }

        public static ControlTemplate GetInvertedTemplate(ControlTemplate originalTemplate)
        {
            return GetTransformedItem(originalTemplate).InvertedTemplate;
        }

        public static ControlTemplate GetCustomInvertedTemplate(ControlTemplate originalTemplate, Color customInvertedColour)
        {
            return GetTransformedItem(originalTemplate).CustomInvertedTemplate(customInvertedColour);
        }

        private static TransformedItem GetTransformedItem(ControlTemplate originalTemplate)
        {
            int templateHashCode = originalTemplate.GetHashCode();
            // Contains is checked first because adding a second item with the same key to a keyed
            // collection throws.
            if (!cache.Contains(templateHashCode))
            {
                cache.Add(new TransformedItem(originalTemplate));
            }

            return cache[templateHashCode];
        }
    }
}
