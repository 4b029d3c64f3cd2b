using System;
using System.Windows;

namespace Lanmeno.IxnoTo.Themes
{
    /// <summary>
    /// <see cref="ResourceDictionary"/> that contains Uri pointers to theme-dependent resource files.
    /// </summary>
    public class ThemeResourceDictionary : ResourceDictionary
    {
        private Uri lightThemeSource;
        private Uri darkThemeSource;

        /// <summary>
        /// Uri pointing to the location of the light theme resource file.
        /// </summary>
        public Uri LightThemeSource
        {
            get { return lightThemeSource; }
            set { lightThemeSource = value; }
        }

        /// <summary>
        /// Uri pointing to the location of the dark theme resource file.
        /// </summary>
        public Uri DarkThemeSource
        {
            get { return darkThemeSource; }
            set { darkThemeSource = value; }
        }

        /// <summary>
        /// Points the source for this resource dictionary to the correct location of
        /// the theme resource file depending on the option the user has chosen for the theme.
        /// 
        /// Does nothing if the source is already set correctly.
        /// </summary>
        public void UpdateSource(IxnoToTheme savedTheme)
        {
            // Only Light picks the light file; every other value, even one cast from an unknown
            // integer, selects the dark file.
            var newSource = savedTheme == IxnoToTheme.Light ? LightThemeSource : DarkThemeSource;
            // Setting Source reloads and replaces this dictionary's contents, so an unchanged Uri
            // is skipped; a missing Uri for the theme leaves the previous resources in place.
            if (newSource != null && Source != newSource)
            {
                Source = newSource;
            }
        }
    }
}
