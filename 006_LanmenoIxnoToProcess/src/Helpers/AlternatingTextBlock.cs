/*
 * Shows a list of text parts in one TextBlock, styling them by turns with two runs taken from its
 * own inlines, and trims them with ellipses so they fit the parent element. The center part (the
 * second part, or the only one) is kept whole where it fits. The part before it is cut from its
 * start, and the parts after it are cut from their end, with TrimSides shortening whichever side
 * measures larger. All sizes come from FormattedText built from a run's font settings. UpdateText
 * rebuilds the inlines on load, on every TextParts change and on every parent resize.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Lanmeno.IxnoTo.Process.Helpers
{
    public class AlternatingTextBlock : TextBlock
    {
        private const char NewLine = '\n';

        /// <summary>
        /// A change calls UpdateText; before Loaded has set run1 and run2, that call only clears
        /// the inlines and returns.
        /// </summary>
        public static readonly DependencyProperty TextPartsProperty = DependencyProperty.Register(
            "TextParts", 
            typeof(IEnumerable<string>), 
            typeof(AlternatingTextBlock), 
            new PropertyMetadata(
                default(IEnumerable<string>), 
                (obj, changedArgs) => ((AlternatingTextBlock)obj).UpdateText()));

        /// <summary>
        /// The parent element, whose ActualWidth sets the width limit.
        /// </summary>
        private FrameworkElement container;
        /// <summary>
        /// Style template for the left part and for parts 2, 4, and so on; run2 styles the center
        /// part and parts 3, 5, and so on.
        /// </summary>
        private Run run1;
        private Run run2;

        public AlternatingTextBlock()
        {
            Loaded += AlternatingTextBlock_Loaded;
        }

        public IEnumerable<string> TextParts
        {
            get { return (IEnumerable<string>)GetValue(TextPartsProperty); }
            set { SetValue(TextPartsProperty, value); }
        }

        private void AlternatingTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.Parent == null)
                throw new InvalidOperationException("AlternatingTextBlock must have a container.");

            container = (FrameworkElement)Parent;
            container.SizeChanged += container_SizeChanged;

            // Runs whose text is a single space are skipped, so they are never taken as templates.
            var runs = Inlines.OfType<Run>().Where(r => r.Text != " ");

            // With fewer than two usable runs, a default Run stands in for each missing template.
            run1 = runs.Any() ? runs.First() : new Run();
            run2 = runs.Count() >= 2 ? runs.Skip(1).First() : new Run();

            UpdateText();
        }

        private void container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateText();
        }

        private void UpdateText()
        {
            // The template runs are reused on every pass, so they are removed here before being
            // added again.
            Inlines.Clear();

            string[] textParts = (TextParts ?? Enumerable.Empty<string>()).ToArray();

            if (textParts.Length == 0)
            {
                Text = string.Empty;
                return;
            }

            if (run1 == null || run2 == null)
                return;

            Run centerRun = run2;

            string centerText = textParts.Length == 1 ? textParts[0] : textParts[1];
            // Example: a container 300 wide gives a limit of 260; a center part 270 wide leaves
            // -10, so only the trimmed center is shown.
            double textWidthLimit = container.ActualWidth - 40;

            double remainingArea = textWidthLimit - GetTextWidth(centerText, centerRun);

            if (remainingArea <= 0)
            {
                // The text wouldn't fit in the center anyway, so single line it and don't display the other text
                centerRun.Text = GetTrimmedText(centerText, textWidthLimit, centerRun);
                Inlines.Add(centerRun);
                return;
            }

            Run leftRun = run1;

            Inlines.Add(leftRun);
            Inlines.Add(centerRun);
            // A rough character limit used to pre-cut long parts before any measuring.
            int stringLengthUpperBound = GetStringLengthUpperBound(run1);

            string leftSideText, fullLeftSideText, rightSideText;

            if (textParts.Length == 1)
            {
                leftSideText = fullLeftSideText = string.Empty;
            }
            else
            {
                leftSideText = fullLeftSideText = textParts[0];

                // The left part is trimmed from its start, so only its last characters are kept; a
                // bound of 50 on an 80-character part keeps the last 50.
                if (fullLeftSideText.Length > stringLengthUpperBound)
                    fullLeftSideText = fullLeftSideText.Substring(fullLeftSideText.Length - stringLengthUpperBound).TrimStart();
            }

            rightSideText = fullLeftSideText;

            string unformattedRightSideText = string.Empty;
            bool trimmedRight = false;

            // Each later part gets a new run styled from the alternating template, and the loop
            // stops after the first part that had to be cut.
            for (int index = 2; index < textParts.Length && !trimmedRight; index++)
            {
                var currentRun = CopyRun(index % 2 == 0 ? run1 : run2);

                Inlines.Add(currentRun);

                string textPart = textParts[index];

                // Holds all the right-side parts so far, so trimming counts the whole tail and not
                // just this part.
                unformattedRightSideText += textPart;

                string unformattedRightSideDisplayText = unformattedRightSideText;

                if (unformattedRightSideDisplayText.Length > stringLengthUpperBound)
                    unformattedRightSideDisplayText = unformattedRightSideDisplayText.Substring(0, stringLengthUpperBound).TrimEnd();
                
                // Each pass starts again from the pre-cut left text, so the left side is fitted
                // against the grown right side.
                fullLeftSideText = rightSideText;

                // When neither side has a line break, both sides are measured as widths with run1
                // and must fit in the space left beside the center.
                if (MaxHeight == double.NaN || (!fullLeftSideText.Contains(NewLine) && !unformattedRightSideDisplayText.Contains(NewLine)))
                {
                    TrimSides(ref fullLeftSideText, ref unformattedRightSideDisplayText, remainingArea, 
                        (leftText, rightText) => GetTextWidth(leftText, run1),
                        (leftText, rightText) => GetTextWidth(rightText, run1));
                }
                else
                {
                    // Otherwise the sizes are wrapped heights at the width limit, and half of the
                    // center line counts toward each side.
                    double centerLineHeight = Math.Max(GetTextHeight(" ", run1), GetTextHeight(" ", run2));

                    TrimSides(ref fullLeftSideText, ref unformattedRightSideDisplayText, MaxHeight,
                        (leftText, rightText) => Math.Max(0, GetTextHeight(leftText, leftRun, textWidthLimit) - centerLineHeight / 2),
                        (leftText, rightText) =>
                        {
                            // The right side's height is measured from the last line of the left
                            // text, because the center and right text continue on that line.
                            int lastNewLineIndex = leftText.LastIndexOf(NewLine);

                            string leftCurrentLine = lastNewLineIndex == -1 ? leftText : leftText.Substring(lastNewLineIndex + 1);

                            // This is the extra height from the center text wrapping, which is
                            // taken away so the center is not counted against the right side.
                            var centerTextExtra = 
                                GetTextHeight(leftCurrentLine + centerText, run1, textWidthLimit) -
                                centerLineHeight;

                            return GetTextHeight(leftCurrentLine + centerText + rightText, run1, textWidthLimit) - centerTextExtra - centerLineHeight / 2;
                        });
                }

                // Example: 30 accumulated characters cut to 22 give 8; a current part of 12
                // characters becomes its first 4 plus "...", and a part shorter than 8 becomes
                // "..." alone.
                int difference = unformattedRightSideText.Length - unformattedRightSideDisplayText.Length;

                trimmedRight = difference > 0;
                
                currentRun.Text = (trimmedRight ? textPart.Substring(0, Math.Max(0, textPart.Length - difference)) + "..." : textPart); 
            }

            // This also counts text removed by the first pre-cut, not only text removed by
            // TrimSides.
            bool trimmedLeft = fullLeftSideText.Length < leftSideText.Length;
            
            leftRun.Text = $"{(trimmedLeft ? "..." : string.Empty)}{fullLeftSideText}";

            centerRun.Text = centerText;
        }

        private static Run CopyRun(Run run)
        {
            // Only the Style is copied to the new run.
            return new Run
            {
                Style = run.Style
            };
        }

        private int GetStringLengthUpperBound(Inline inline)
        {
            // Characters per line are estimated from the width of one space.
            int maxCharsPerLine = (int)(container.ActualWidth / GetTextWidth(" ", inline));
            int maxLines = MaxHeight == double.NaN ? 1 : Math.Max(1, (int)(MaxHeight / GetTextHeight(" ", inline)));

            return maxCharsPerLine * maxLines;
        }

        /// <summary>
        /// Cuts text on both size by alternating text on each side
        /// </summary>
        private static void TrimSides(ref string leftSideText, ref string rightSideText, double maxTextSize, Func<string, string, double> getLeftTextSize, Func<string, string, double> getRightTextSize)
        {
            // The f-prefixed copies hold the text as it will be shown, with its ellipsis, and are
            // what gets measured; the ref strings hold the text without it.
            string fleftSideText = leftSideText, frightSideText = rightSideText;
            double leftSize = getLeftTextSize(fleftSideText, frightSideText);
            double rightSize = getRightTextSize(fleftSideText, frightSideText);

            // The loop stops once the sides fit or both are empty.
            while (leftSize + rightSize > maxTextSize && leftSideText.Length + rightSideText.Length != 0)
            {
                // Trim the side which uses more space than the other
                if (leftSideText.Length != 0 && (leftSize > rightSize || rightSideText.Length == 0))
                {
                    // Trim from left

                    int newLinePos = leftSideText.IndexOf(NewLine);

                    // A line break within the first 40 characters drops that whole first line;
                    // otherwise it removes 20 characters, or 1 when the text has 100 characters or
                    // fewer.
                    if (newLinePos == -1 || newLinePos > 40)
                    {
                        int trimLength = leftSideText.Length > 100 ? 20 : 1; // Speed up by trimming in bulk if possible

                        leftSideText = leftSideText.Substring(trimLength).TrimStart();
                    }
                    else
                    {
                        leftSideText = leftSideText.Substring(newLinePos + 1).TrimStart();
                    }

                    fleftSideText = $"...{leftSideText}";

                    leftSize = getLeftTextSize(fleftSideText, frightSideText);
                }
                else
                {
                    // Trim from right

                    int newLinePos = rightSideText.LastIndexOf(NewLine);

                    // This mirrors the left case: it drops a short last line, or else removes
                    // characters from the end.
                    if (newLinePos == -1 || rightSideText.Length - newLinePos > 40)
                    {
                        int trimLength = rightSideText.Length > 100 ? 20 : 1; // Speed up by trimming in bulk if possible

                        rightSideText = rightSideText.Substring(0, rightSideText.Length - trimLength).TrimEnd();
                    }
                    else
                    {
                        rightSideText = rightSideText.Substring(0, newLinePos).TrimEnd();
                    }

                    frightSideText = $"{rightSideText}...";

                    rightSize = getRightTextSize(fleftSideText, frightSideText);
                }
            }
        }

        private static string GetTrimmedText(string text, double widthLimit, Inline inline)
        {
            double width = GetTextWidth(text, inline);

            if (width <= widthLimit) return text;

            // Removes one character at a time until the text plus "..." fits, which can leave just
            // "...".
            do
            {
                text = text.Substring(0, text.Length - 1).TrimEnd();
                width = GetTextWidth(text + "...", inline);
            } while (width > widthLimit && text.Length != 0);

            return text + "...";
        }

        private static double GetTextWidth(string text, Inline inline)
        {
            // Calculate width of string using same font family, weight, style and size
            var formattedText = GetFormattedText(text, inline);

            // Trailing spaces are counted, so measuring " " gives a real width.
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        private static double GetTextHeight(string text, Inline inline, double maxTextWidth = 0)
        {
            if (text.EndsWith(Environment.NewLine))
            {
                text += " "; // This is required to take the preceding blank line into account
            }

            var formattedText = GetFormattedText(text, inline);

            // With a width limit the text wraps, so the height covers every wrapped line.
            if (maxTextWidth > 0)
                formattedText.MaxTextWidth = maxTextWidth;  

            return formattedText.Height;
        }

        private static FormattedText GetFormattedText(string text, Inline inline)
        {
            // Uses the first typeface of the run's font family and the current culture.
            return new FormattedText(
                text, 
                CultureInfo.CurrentCulture, 
                inline.FlowDirection, 
                inline.FontFamily.GetTypefaces().First(), 
                inline.FontSize, 
                inline.Foreground);
        }
    }
}
