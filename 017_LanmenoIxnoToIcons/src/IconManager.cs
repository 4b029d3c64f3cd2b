using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Icons
{
    /// <summary>
    /// Provides access to the icon resources.
    /// </summary>
    public static class IconManager
    {
        /// <summary>
        /// Loaded once and shared by every caller; stays null until Initialize runs, which GetIcon
        /// uses as its lazy-load signal.
        /// </summary>
        static ResourceDictionary resourceDictionary;

        public static void Initialize()
        {
            // With no running Application, initialization proceeds on any thread.
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                throw new Exception("Initialization must be run on UI thread.");
            }

            resourceDictionary = new ResourceDictionary { Source = new Uri("pack://application:,,,/Lanmeno.IxnoTo.Icons;component/IconResources.xaml") };
        }

        /// <summary>
        /// Returns content for the given AppIcon enumeration.
        /// </summary>
        /// <param name="appIcon">An element from the AppIcon enumeration.</param>
        public static ControlTemplate GetIcon(AppIcon appIcon)
        {
            if (resourceDictionary == null)
            {
                Initialize();
            }
            // Keys are built from the enum member name, so IconResources.xaml must contain a
            // matching "AppIcon_<Name>" entry.
            return (ControlTemplate)resourceDictionary[$"AppIcon_{appIcon}"];
        }
    }
}
