using System;
using System.Windows;

namespace Lanmeno.IxnoTo.Themes
{

    /// <summary>
    /// <see cref="ResourceDictionary"/> that contains icon ResourceKey and ImageSource pairs and Uri pointers to theme-dependent image files.
    /// </summary>
    public class PropertyGridIconUriResourceDictionary : ResourceDictionary
    {
        private Uri lightThemeIconUriSource;
        private Uri darkThemeIconUriSource;

        /// <summary>
        /// Uri pointing to the location of the icon file to use in the light theme.
        /// </summary>
        public Uri LightThemeIconUriSource
        {
            get { return lightThemeIconUriSource; }
            set { lightThemeIconUriSource = value; }
        }

        /// <summary>
        /// Uri pointing to the location of the icon file to use in the dark theme.
        /// </summary>
        public Uri DarkThemeIconUriSource
        {
            get { return darkThemeIconUriSource; }
            set { darkThemeIconUriSource = value; }
        }

        /// <summary>
        /// Points the source for this resource dictionary to the correct location of
        /// the icon resource file depending on the option the user has chosen for the theme.
        /// 
        /// Does nothing if the source is already set correctly.
        /// </summary>
        public void UpdateSource(IxnoToTheme savedTheme)
        {
            // Any value other than Light, including an undefined enum value, falls through to the
            // dark source.
            var newSource = savedTheme == IxnoToTheme.Light ? LightThemeIconUriSource :
                DarkThemeIconUriSource;
            // A null Uri for the chosen theme keeps the current Source instead of clearing it, and
            // skipping an equal Uri avoids reloading the icon file and refreshing every consumer
            // of these keys.
            if (newSource != null && Source != newSource)
            {
                Source = newSource;
            }
        }
    }
}
