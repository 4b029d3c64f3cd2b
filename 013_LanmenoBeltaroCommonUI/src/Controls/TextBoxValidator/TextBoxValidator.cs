/*
 * A TextBox subclass whose attached properties drive two overlays in the box's adorner layer: an
 * error icon shown while IsValid is false, and a gray watermark shown while the box is empty and
 * not focused. A change to IsValid goes through AddOrRemoveValidationErrorIcon. That method builds
 * a ContentControl from the ValidationIcon template, sizes it from IconHeight, gives it
 * ValidationMessage as tooltip and wraps it in an ErrorIconAdorner placed by IconPlacement. A
 * later ValidationMessage change rewrites the tooltip of an icon already shown. Setting Watermark
 * hooks focus, load and text handlers that add or remove a WatermarkAdorner.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanmeno.Beltaro.Common.UI.Controls.TextBoxValidator
{
    /// <summary>
    /// Declares no instance state; all behaviour is static and is keyed to each box through the
    /// attached properties below.
    /// </summary>
    public class TextBoxValidator : TextBox
    {
        #region Validation Attached Properties

        /// <summary>
        /// Defaults to true, so no icon exists until the value is set to false; setting false again
        /// raises no callback and adds nothing.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.RegisterAttached("IsValid", typeof(bool), typeof(TextBoxValidator),
                new PropertyMetadata(true, new PropertyChangedCallback(IsValidChanged)));

        /// <summary>
        /// Copied into the icon's tooltip when the icon is built; ValidationMessageChanged pushes
        /// later values into an icon already shown.
        /// </summary>
        public static readonly DependencyProperty ValidationMessageProperty =
            DependencyProperty.RegisterAttached("ValidationMessage", typeof(string), typeof(TextBoxValidator),
                new PropertyMetadata(new PropertyChangedCallback(ValidationMessageChanged)));

        /// <summary>
        /// Has no callback and is read only when an icon is built, so it must be set before IsValid
        /// turns false or that change shows nothing.
        /// </summary>
        public static readonly DependencyProperty ValidationIconProperty =
            DependencyProperty.RegisterAttached("ValidationIcon", typeof(ControlTemplate), typeof(TextBoxValidator));

        /// <summary>
        /// The callback only wires event handlers; the text itself is read each time a watermark
        /// adorner is created.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxValidator),
                new PropertyMetadata(new PropertyChangedCallback(WatermarkChanged)));

        /// <summary>
        /// A null default makes the icon height fall back to a fraction of the box's ActualHeight.
        /// </summary>
        public static readonly DependencyProperty IconHeight =
            DependencyProperty.RegisterAttached("IconHeight", typeof(double?), typeof(TextBoxValidator), new PropertyMetadata(null));

        /// <summary>
        /// Read only when an icon is built, so changing it later does not move an icon already
        /// shown.
        /// </summary>
        public static readonly DependencyProperty IconPlacement =
            DependencyProperty.RegisterAttached("IconPlacement", typeof(IconPosition), typeof(TextBoxValidator),
                new PropertyMetadata(IconPosition.Middle));

        /// <summary>
        /// This accessor and every other Get/Set pair here throw ArgumentNullException for a null
        /// item before touching the property.
        /// </summary>
        public static bool GetIsValid(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (bool)item.GetValue(IsValidProperty);
        }

        public static void SetIsValid(DependencyObject item, bool isValid)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(IsValidProperty, isValid);
        }

        public static string GetValidationMessage(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (string)item.GetValue(ValidationMessageProperty);
        }

        public static void SetValidationMessage(DependencyObject item, string validationMessage)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(ValidationMessageProperty, validationMessage);
        }

        public static ControlTemplate GetValidationIcon(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (ControlTemplate)item.GetValue(ValidationIconProperty);
        }

        public static void SetValidationIcon(DependencyObject item, ControlTemplate validationIcon)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(ValidationIconProperty, validationIcon);
        }

        public static string GetWatermark(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (string)item.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject item, string watermark)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(WatermarkProperty, watermark);
        }

        /// <summary>
        /// Gets the height of the icon inside the textbox. Returns NULL if the default value is used.
        /// </summary>
        public static double? GetIconHeight(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (double?)item.GetValue(IconHeight);
        }

        /// <summary>
        /// Sets the height of the icon inside the textbox. A NULL value will use the default value instead.
        /// </summary>
        public static void SetIconHeight(DependencyObject item, double? height)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(IconHeight, height);
        }

        /// <summary>
        /// Gets the placement of where the icon should be rendered inside the textbox.
        /// </summary>
        public static IconPosition GetIconPlacement(DependencyObject item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return (IconPosition)item.GetValue(IconPlacement);
        }

        /// <summary>
        /// Sets the placement of where the icon should be rendered inside the textbox.
        /// </summary>
        public static void SetIconPlacement(DependencyObject item, IconPosition position)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            item.SetValue(IconPlacement, position);
        }

        /// <summary>
        /// Returns without change when no adorner layer is found above the box, for example before
        /// it sits under an AdornerDecorator; it is public, so a caller can run it again once a
        /// layer exists.
        /// </summary>
        public static void AddOrRemoveValidationErrorIcon(TextBoxValidator textBoxValidator, bool isValid)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(textBoxValidator);

            if (adornerLayer == null)
            {
                return;
            }

            if (!isValid)
            {
                AddValidationErrorIconAdorner(textBoxValidator, adornerLayer);
            }
            else
            {
                RemoveValidationErrorIconAdorner(textBoxValidator, adornerLayer);
            }
        }

        private static void IsValidChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            // The property is attached and may be set on any object, but only a TextBoxValidator
            // reacts to it.
            if (!(target is TextBoxValidator textBoxValidator))
            {
                return;
            }

            bool isValid = (bool) args.NewValue;
            AddOrRemoveValidationErrorIcon(textBoxValidator, isValid);
        }

        private static void AddValidationErrorIconAdorner(TextBoxValidator textBoxValidator, AdornerLayer adornerLayer)
        {
            var iconTemplate = (ControlTemplate)textBoxValidator.GetValue(ValidationIconProperty);

            // Without an icon template the invalid state shows nothing at all.
            if (iconTemplate == null)
            {
                return;
            }

            string validationMessage = (string)textBoxValidator.GetValue(ValidationMessageProperty);
            // Height example: with IconHeight unset and ActualHeight 30, the icon is 30 × 0.6 = 18
            // high; before layout ActualHeight is 0, so the icon gets height 0.
            var errorIconContentControl = new ContentControl
            {
                Template = iconTemplate,
                Height = GetIconHeight(textBoxValidator) ?? textBoxValidator.ActualHeight * 0.6,
                IsTabStop = false,
                ToolTip = validationMessage,
            };

            // The placement is fixed here, at construction time.
            var errorIconAdorner = new ErrorIconAdorner(textBoxValidator, errorIconContentControl, GetIconPlacement(textBoxValidator));
            
            adornerLayer.Add(errorIconAdorner);
        }

        private static void RemoveValidationErrorIconAdorner(TextBoxValidator textBoxValidator, AdornerLayer adornerLayer)
        {
            // GetAdorners gives null when the element has no adorners at all, hence the guard.
            var adorners = adornerLayer.GetAdorners(textBoxValidator);
            if (adorners == null)
            {
                return;
            }

            // Only the first ErrorIconAdorner found is removed.
            var errorIconAdorner = adorners.OfType<ErrorIconAdorner>().FirstOrDefault();
            if (errorIconAdorner != null)
            {
                adornerLayer.Remove(errorIconAdorner);
            }
        }

        private static void ValidationMessageChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            if (!(target is TextBoxValidator textBoxValidator))
            {
                return;
            }

            string validationMessage = (string)args.NewValue;

            var adornerLayer = AdornerLayer.GetAdornerLayer(textBoxValidator);

            if (adornerLayer == null)
            {
                return;
            }

            var adorners = adornerLayer.GetAdorners(textBoxValidator);
            if (adorners == null)
            {
                return;
            }

            // The cast below relies on Content being the ContentControl built in
            // AddValidationErrorIconAdorner.
            var errorIconAdorner = adorners.OfType<ErrorIconAdorner>().FirstOrDefault();
            if (errorIconAdorner != null)
            {
                ((ContentControl)errorIconAdorner.Content).ToolTip = validationMessage;
            }
        }

        #endregion Validation Attached Properties

        #region Watermark Attached Properties

        /// <summary>
        /// Each change of the value attaches another set of handlers to the same box.
        /// </summary>
        private static void WatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBoxValidator textBoxValidator))
            {
                return;
            }

            textBoxValidator.Loaded += TextBoxValidator_Loaded;
            textBoxValidator.GotFocus += TextBoxValidator_GotFocus;
            // Losing focus runs the load logic, so leaving an empty box brings the watermark back.
            textBoxValidator.LostFocus += TextBoxValidator_Loaded;
            textBoxValidator.TextChanged += TextBoxValidator_TextChanged;
        }

        /// <summary>
        /// Only removes; clearing the text while focused shows no watermark until focus leaves or
        /// the box loads again.
        /// </summary>
        private static void TextBoxValidator_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBoxValidator = (TextBoxValidator)sender;
            bool textBoxIsEmpty = TextBoxIsEmpty(textBoxValidator);
            if (!textBoxIsEmpty)
            {
                RemoveWatermarkAdorner(textBoxValidator);
            }
        }

        /// <summary>
        /// A non-empty box has already lost its watermark through TextChanged, so only the empty
        /// case needs removing here.
        /// </summary>
        private static void TextBoxValidator_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBoxValidator = (TextBoxValidator)sender;
            bool textBoxIsEmpty = TextBoxIsEmpty(textBoxValidator);
            if (textBoxIsEmpty)
            {
                RemoveWatermarkAdorner(textBoxValidator);
            }
        }

        private static void TextBoxValidator_Loaded(object sender, RoutedEventArgs e)
        {
            var textBoxValidator = (TextBoxValidator)sender;
            // A focused box never shows the watermark; on LostFocus IsFocused is already false, so
            // the empty check below decides.
            if (textBoxValidator.IsFocused)
            {
                RemoveWatermarkAdorner(textBoxValidator);
                return;
            }

            bool textBoxIsEmpty = TextBoxIsEmpty(textBoxValidator);
            if (textBoxIsEmpty)
            {
                AddWatermarkAdorner(textBoxValidator);
            }
        }

        /// <summary>
        /// A fresh TextBlock is built on every call, picking up the current Watermark text.
        /// </summary>
        private static void AddWatermarkAdorner(TextBoxValidator textBoxValidator)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(textBoxValidator);
            if (adornerLayer == null)
            {
                return;
            }

            var watermarkAdorner =
                new WatermarkAdorner(textBoxValidator, CreateWatermarkAdornerElement(textBoxValidator));
            adornerLayer.Add(watermarkAdorner);
        }

        private static void RemoveWatermarkAdorner(TextBoxValidator textBoxValidator)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(textBoxValidator);
            if (adornerLayer == null)
            {
                return;
            }

            var adorners = adornerLayer.GetAdorners(textBoxValidator);
            if (adorners == null)
            {
                return;
            }

            // Only the first WatermarkAdorner found is removed.
            var watermarkAdorner = adorners.OfType<WatermarkAdorner>().FirstOrDefault();
            if (watermarkAdorner != null)
            {
                adornerLayer.Remove(watermarkAdorner);
            }
        }

        private static TextBlock CreateWatermarkAdornerElement(TextBoxValidator textBoxValidator)
        {
            // Light gray text with an I-beam cursor, pushed 5 units in from the left and centred
            // vertically inside the box.
            var watermarkAdornerElement = new TextBlock
            {
                Text = GetWatermark(textBoxValidator),
                Foreground = Brushes.LightGray,
                Cursor = Cursors.IBeam,
                Padding = new Thickness(left: 5, top: 0, right: 0, bottom: 0),
                VerticalAlignment = VerticalAlignment.Center,
            };

            return watermarkAdornerElement;
        }

        private static bool TextBoxIsEmpty(TextBoxValidator textBoxValidator)
        {
            // Null and empty text count as empty; whitespace counts as text.
            bool textBoxIsEmpty = string.IsNullOrEmpty(textBoxValidator.Text);

            return textBoxIsEmpty;
        }

        #endregion Watermark Attached Properties
    }
    
}
