/*
 * Shows a recoloured copy of an image template and swaps it for an inverted copy while the parent
 * is both selected and focused. Two elements from the XAML, originalImage and invertedImage, hold
 * the two renderings. Attached properties feed in templates, colours and parent state through
 * static change callbacks, which act only when the target is an ImageInverterControl.
 * TransformationManager builds the templates and caches them per source template. The inverted one
 * is built the first time it is shown and rebuilt after each new image template, and DisplayColour
 * and ImageTemplate may be set in either order.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using MediaColor = System.Windows.Media.Color;
using ControlColour = System.Windows.Media.Color;

namespace Lanmeno.IxnoTo.Api.Controls.ImageInverterControl
{
    public partial class ImageInverterControl : UserControl
    {
        /// <summary>
        /// Set once a non-null ImageTemplate arrives; while it is false, no template is built or
        /// recoloured.
        /// </summary>
        bool hasTemplate = false;
        /// <summary>
        /// False until the inverted template for the current imageTemplate is built, and cleared on
        /// each new template so that the next showing rebuilds it.
        /// </summary>
        bool hasInvertedTemplate = false;
        /// <summary>
        /// Set by the first DisplayColour change and never cleared, so every later image template
        /// is recoloured with the current DisplayColour.
        /// </summary>
        bool hasDisplayColour = false;
        /// <summary>
        /// The unrecoloured source template; the display-colour and inverted templates are both
        /// derived from it, not from each other.
        /// </summary>
        ControlTemplate imageTemplate;
        /// <summary>
        /// Local copies of the two parent flags, so that each change callback can test the other
        /// one.
        /// </summary>
        bool isSelected = false;
        bool isFocused = false;

        public static readonly DependencyProperty ImageTemplateProperty = DependencyProperty.RegisterAttached("ImageTemplate", typeof(ControlTemplate), typeof(ImageInverterControl),
                                                                                                                  new UIPropertyMetadata(new PropertyChangedCallback(ImageTemplateChanged)));

        public static readonly DependencyProperty DisplayColourProperty = DependencyProperty.RegisterAttached("DisplayColour", typeof(ControlColour), typeof(ImageInverterControl),
                                                                                                                  new UIPropertyMetadata(new PropertyChangedCallback(DisplayColourChanged)));

        public static readonly DependencyProperty ParentIsSelectedProperty = DependencyProperty.RegisterAttached("ParentIsSelected", typeof(bool), typeof(ImageInverterControl),
                                                                                                                  new UIPropertyMetadata(new PropertyChangedCallback(ParentIsSelectedChanged)));

        public static readonly DependencyProperty ParentIsFocusedProperty = DependencyProperty.RegisterAttached("ParentIsFocused", typeof(bool), typeof(ImageInverterControl),
                                                                                                                 new UIPropertyMetadata(new PropertyChangedCallback(ParentIsFocusedChanged)));

        /// <summary>
        /// Has no change callback: it is read only when an inverted template is built, so a new
        /// value takes effect after the next ImageTemplate change. With the default White, every
        /// hex fill and stroke turns white rather than being inverted per channel, unless it is set
        /// to null.
        /// </summary>
        public static readonly DependencyProperty DefaultSelectedAndFocusedColourProperty = DependencyProperty.RegisterAttached("DefaultSelectedAndFocusedColour", typeof(MediaColor?), typeof(ImageInverterControl),
                                                                                                                                new PropertyMetadata(Colors.White));

        public ImageInverterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get the image template property value
        /// </summary>
        public static ControlTemplate GetImageTemplate(DependencyObject obj)
        {
            return (ControlTemplate)obj.GetValue(ImageTemplateProperty);
        }

        /// <summary>
        /// Set the image template property value
        /// </summary>
        public static void SetImageTemplate(DependencyObject obj, ControlTemplate tenplate)
        {
            obj.SetValue(ImageTemplateProperty, tenplate);
        }

        /// <summary>
        /// Get the display colour property value
        /// </summary>
        public static ControlColour GetDisplayColour(DependencyObject obj)
        {
            return (ControlColour)obj.GetValue(DisplayColourProperty);
        }

        /// <summary>
        /// Set the display colour property value
        /// </summary>
        public static void SetDisplayColour(DependencyObject obj, ControlColour colour)
        {
            obj.SetValue(DisplayColourProperty, colour);
        }

        /// <summary>
        /// Get the selected property
        /// </summary>
        public static bool GetParentIsSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(ParentIsSelectedProperty);
        }

        /// <summary>
        /// Set the  selected property value
        /// </summary>
        public static void SetParentIsSelected(DependencyObject obj, bool isSelected)
        {
            obj.SetValue(ParentIsSelectedProperty, isSelected);
        }

        /// <summary>
        /// Get the focused property
        /// </summary>
        public static bool GetParentIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(ParentIsFocusedProperty);
        }

        /// <summary>
        /// Set the  focused property value
        /// </summary>
        public static void SetParentIsFocused(DependencyObject obj, bool isFocused)
        {
            obj.SetValue(ParentIsFocusedProperty, isFocused);
        }

        /// <summary>
        /// Get the default selected and focused display colour
        /// </summary>
        public static MediaColor? GetDefaultSelectedAndFocusedColour(DependencyObject obj)
        {
            return (MediaColor?)obj.GetValue(DefaultSelectedAndFocusedColourProperty);
        }

        /// <summary>
        /// Set the default selected and focused display colour
        /// </summary>
        public static void SetDefaultSelectedAndFocusedColour(DependencyObject obj, MediaColor? colour)
        {
            obj.SetValue(DefaultSelectedAndFocusedColourProperty, colour);
        }

        /// <summary>
        /// Builds the inverted template at most once per image template, then shows it. The colour
        /// is read from this control: with a value, every hex fill and stroke takes that colour;
        /// with null, each channel is inverted, so #336699 becomes #CC9966. Without a template only
        /// the visibility changes.
        /// </summary>
        private void MakeInvertedImageVisible()
        {
            if (hasTemplate && !hasInvertedTemplate)
            {
                invertedImage.Template = GetDefaultSelectedAndFocusedColour(this).HasValue ? TransformationManager.GetCustomInvertedTemplate(imageTemplate, GetDefaultSelectedAndFocusedColour(this).Value) : TransformationManager.GetInvertedTemplate(imageTemplate);
                hasInvertedTemplate = true;
            }

            invertedImage.Visibility = Visibility.Visible;
        }

        private void ApplyImageTemplate(ControlTemplate template)
        {
            // Keeps the source template for later derivations before any recolouring replaces
            // originalImage.Template.
            imageTemplate = originalImage.Template = template;
            // Applies a colour that was set before this template arrived, or carries the current
            // colour over to the new template.
            if (hasDisplayColour) ApplyDisplayColour(GetDisplayColour(this));
            hasInvertedTemplate = false;
            // If the inverted image is on screen, rebuild it now from the new template; otherwise
            // it is rebuilt the next time it is shown.
            if (invertedImage.Visibility == Visibility.Visible)
            {
                MakeInvertedImageVisible();
            }
        }

        private void ApplyDisplayColour(ControlColour displayColour)
        {
            // Before any template arrives, the colour is only remembered through hasDisplayColour,
            // and ApplyImageTemplate applies it later.
            if (hasTemplate)
            {
                originalImage.Template = TransformationManager.GetDisplayColourTemplate(imageTemplate, displayColour);
            }
        }

        private static void ImageTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ImageInverterControl iic = target as ImageInverterControl;
            if (iic != null)
            {
                // A null template clears only the flag; both images keep the templates they
                // already have.
                if (args.NewValue != null)
                {
                    // The flag must be set before ApplyImageTemplate, because its colour and
                    // inversion steps check it.
                    iic.hasTemplate = true;
                    iic.ApplyImageTemplate((ControlTemplate)args.NewValue);
                }
                else
                    iic.hasTemplate = false;
            }
        }

        private static void DisplayColourChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ImageInverterControl iic = target as ImageInverterControl;
            if (iic != null)
            {
                iic.hasDisplayColour = true;
                iic.ApplyDisplayColour((ControlColour)args.NewValue);
            }
        }

        private static void ParentIsSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ImageInverterControl iic = target as ImageInverterControl;
            if (iic != null)
            {
                // The inverted image shows only while both parent flags are true; any other
                // combination shows the original. For example, selecting an unfocused parent keeps
                // the original visible until focus arrives.
                bool parentIsSelected = (bool)args.NewValue;
                iic.isSelected = parentIsSelected;
                if (parentIsSelected && iic.isFocused)
                {
                    iic.originalImage.Visibility = Visibility.Hidden;
                    iic.MakeInvertedImageVisible();
                }
                else
                {
                    iic.originalImage.Visibility = Visibility.Visible;
                    iic.invertedImage.Visibility = Visibility.Hidden;
                }
            }
        }

        private static void ParentIsFocusedChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ImageInverterControl iic = target as ImageInverterControl;
            if (iic != null)
            {
                // Mirrors ParentIsSelectedChanged, with the roles of the two flags swapped.
                bool parentIsFocused = (bool)args.NewValue;
                iic.isFocused = parentIsFocused;
                if (parentIsFocused && iic.isSelected)
                {
                    iic.originalImage.Visibility = Visibility.Hidden;
                    iic.MakeInvertedImageVisible();
                }
                else
                {
                    iic.originalImage.Visibility = Visibility.Visible;
                    iic.invertedImage.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
