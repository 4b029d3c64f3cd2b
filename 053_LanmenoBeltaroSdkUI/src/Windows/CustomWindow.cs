using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Lanmeno.Beltaro.Sdk.UI.UXServices;

namespace Lanmeno.Beltaro.Sdk.UI.Windows
{
    /// <summary>
    /// Base window of the designer's windows and editors. A window that sets
    /// <see cref="PersistLayout"/> gets its place and size back from <see cref="ExternalSettings"/>
    /// when it opens and stores them there when it closes, together with the extra values its
    /// subclass fetches and applies.
    /// </summary>
    public class CustomWindow : Window
    {
        private const string LeftKey = "Left";
        private const string TopKey = "Top";
        private const string WidthKey = "Width";
        private const string HeightKey = "Height";
        private const string WindowStateKey = "WindowState";

        /// <summary>
        /// Whether the place and size are restored on open and saved on close. Read when the
        /// window opens and when it closes, so a subclass may decide it in its constructor.
        /// </summary>
        protected virtual bool PersistLayout => false;

        /// <summary>
        /// Applies the subclass's own values from the stored layout; called once the window's
        /// content exists, before it is shown.
        /// </summary>
        protected virtual void ApplyAdditionalLayoutInfo(Dictionary<string, string> layoutInfo)
        {
        }

        /// <summary>
        /// Returns the subclass's own values to store with the layout; null stores none.
        /// </summary>
        protected virtual Dictionary<string, string> FetchAdditionalLayoutInfo()
        {
            return null;
        }

        /// <summary>
        /// The layout is stored under the window's type name, so all windows of one kind share it.
        /// </summary>
        private string LayoutName => GetType().FullName;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (!PersistLayout)
                return;

            var layoutInfo = ExternalSettings.Get(LayoutName);
            if (layoutInfo == null)
                return;

            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = double.Parse(layoutInfo[LeftKey], CultureInfo.InvariantCulture);
            Top = double.Parse(layoutInfo[TopKey], CultureInfo.InvariantCulture);
            Width = double.Parse(layoutInfo[WidthKey], CultureInfo.InvariantCulture);
            Height = double.Parse(layoutInfo[HeightKey], CultureInfo.InvariantCulture);
            // A minimised window opens normal again.
            if (Enum.Parse<WindowState>(layoutInfo[WindowStateKey]) == WindowState.Maximized)
                WindowState = WindowState.Maximized;

            ApplyAdditionalLayoutInfo(layoutInfo);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Saved only when the close goes ahead, while the window still has its bounds.
            if (e.Cancel || !PersistLayout)
                return;

            // RestoreBounds holds the normal place and size while the window is maximised.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, Width, Height) : RestoreBounds;
            var layoutInfo = new Dictionary<string, string>
            {
                [LeftKey] = bounds.Left.ToString(CultureInfo.InvariantCulture),
                [TopKey] = bounds.Top.ToString(CultureInfo.InvariantCulture),
                [WidthKey] = bounds.Width.ToString(CultureInfo.InvariantCulture),
                [HeightKey] = bounds.Height.ToString(CultureInfo.InvariantCulture),
                [WindowStateKey] = WindowState.ToString()
            };

            var additionalLayoutInfo = FetchAdditionalLayoutInfo();
            if (additionalLayoutInfo != null)
            {
                foreach (var entry in additionalLayoutInfo)
                    layoutInfo[entry.Key] = entry.Value;
            }

            ExternalSettings.Set(LayoutName, layoutInfo);
        }
    }
}
