using System;
using System.Windows;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api;
using Lanmeno.IxnoTo.Themes;
using Lanmeno.IxnoTo.UI.Configuration;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The designer application: its entry point and its application-wide resources.
    /// </summary>
    internal sealed class App : Application
    {
        private static readonly Uri lightThemeSource = new("pack://application:,,,/Lanmeno.IxnoTo.Themes;component/Themes/LightTheme.xaml");
        private static readonly Uri darkThemeSource = new("pack://application:,,,/Lanmeno.IxnoTo.Themes;component/Themes/DarkTheme.xaml");

        [STAThread]
        private static void Main(string[] args)
        {
            var app = new App();

            // A solution file given as the first argument is opened by MainView's startup
            // sequence. The debug package options all start with '-'.
            if (args.Length > 0 && !args[0].StartsWith("-"))
                app.Properties["ApplicationFilePath"] = args[0];

            var context = new ApplicationContext("Designer", (level, message) => LogManager.Instance.GetCurrentClassLogger().Log(level, message));

            // Null unless the command line names a plugin package to debug.
            var debugPluginPackage = DebugPluginPackage.CreateFromArguments(args, context.Info.PluginVersion);

            var configurationManager = new ConfigurationManager(context);

            // The theme resources hold the brushes that the windows and adorners look up by key
            // (for example "Canvas"), so they are merged before the main view is built.
            var themeResources = new ThemeResourceDictionary { LightThemeSource = lightThemeSource, DarkThemeSource = darkThemeSource };
            themeResources.UpdateSource(Enum.Parse<IxnoToTheme>(configurationManager.Theme));
            app.Resources.MergedDictionaries.Add(themeResources);

            app.Run(new MainView(debugPluginPackage, context, configurationManager));
        }
    }
}
