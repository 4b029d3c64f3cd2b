using System;
using System.Windows;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Resources
{
    public static class IconManager
    {
        static ResourceDictionary resourceDictionary;

        /// <summary>
        /// Initializes the resource dictionary.
        /// Must be run on the UI thread after the WPF application has been initialized.
        /// </summary>
        public static void Initialize()
        {
            if (Application.Current?.Dispatcher == null)
                throw new Exception("Application must be initialized.");
            // Checked because a ResourceDictionary belongs to the thread that creates it.
            if (!Application.Current.Dispatcher.CheckAccess())
                throw new Exception("Initialization must be run on UI thread.");

            resourceDictionary = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Lanmeno.IxnoTo.Resources;component/IconResources.xaml")
            };
        }

        /// <summary>
        /// Gets the icon (ControlTemplate) with the given app icon enum value.
        /// </summary>
        /// <param name="appIcon">Enum value identifying the icon</param>
        public static ControlTemplate GetIcon(AppIcon appIcon)
        {
            // Lazy load on first request, so GetIcon inherits Initialize's rule: the first call
            // must come from the UI thread of a running application or it throws.
            if (resourceDictionary == null)
                Initialize();
            // The key is "AppIcon_" plus the enum member's name, so Kebab_White looks up
            // "AppIcon_Kebab_White"; renaming a member breaks its lookup unless the XAML key
            // changes too.
            return (ControlTemplate)resourceDictionary[$"AppIcon_{appIcon}"];
        }
    }

    /// <summary>
    /// Member names are resource keys.
    /// </summary>
    public enum AppIcon
    {
        Blank,
        Breakpoint,
        BreakpointDimmed,
        CircledInformation,
        CircledTick,
        Copy,
        Custom,
        Cut,
        EditExpression,
        EditFields,
        EditList,
        EditText,
        Event,
        ExecutionPathLoop,
        ExecutionPathSingle,
        FolderClose,
        FolderOpen,
        Kebab,
        Kebab_White,
        Beltaro,
        Packages,
        Process,
        Project,
        Settings,
        Solution,
        ValidationError,
        ValidationInformation,
        ValidationWarning,
    }
}
