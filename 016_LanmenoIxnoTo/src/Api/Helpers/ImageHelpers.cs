using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Lanmeno.IxnoTo.Api.Helpers
{
    /// <summary>
    /// Builds icon control templates from XAML resources and keeps them cached per resource path
    /// and assembly for the life of the process.
    /// </summary>
    public static class ImageHelpers
    {
        #region Fields

        private static readonly Dictionary<string, ControlTemplate> imageCache;

        #endregion

        #region Constructors

        static ImageHelpers()
        {
            imageCache = new Dictionary<string, ControlTemplate>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads xaml image for plugin based on plugin's type
        /// </summary>
        /// <param name="providerType">Type of function or service's provider</param>
        /// <returns>Image control template</returns>
        public static ControlTemplate LoadPluginXamlImage(Type providerType)
        {
            return LoadPluginXamlImage(providerType.Assembly);
        }

        /// <summary>
        /// A plugin's icon is always read from "/PluginIcon.xaml" at the root of that plugin's own
        /// assembly.
        /// </summary>
        public static ControlTemplate LoadPluginXamlImage(Assembly assembly)
        {
            return LoadXamlImageFromResource("/PluginIcon.xaml", assembly);
        }

        /// <summary>
        /// Retrieve an image control from a predefiend set of resources
        /// </summary>
        /// <returns>Requested image as a control or null if it does not exist</returns>
        public static ControlTemplate LoadFunctionXamlImage()
        {
            return LoadXamlImageFromResource("/Resources/Function.xaml", typeof(ImageHelpers).Assembly);
        }

        public static ControlTemplate LoadServiceXamlImage()
        {
            return LoadXamlImageFromResource("/Resources/Service.xaml", typeof(ImageHelpers).Assembly);
        }

        public static ControlTemplate LoadTypeXamlImage()
        {
            return LoadXamlImageFromResource("/Resources/Type.xaml", typeof(ImageHelpers).Assembly);
        }

        public static ControlTemplate LoadNullTypeXamlImage()
        {
            return LoadXamlImageFromResource("/Resources/NullType.xaml", typeof(ImageHelpers).Assembly);
        }

        /// <summary>
        /// Load image control from a resource with the specified path
        /// </summary>
        /// <param name="resourcePath">Path to resource in the specified assembly</param>
        /// <param name="resourceAssembly">Assembly for the required resource</param>
        /// <returns>Image control generated from the XAML resource, or null if it cannot be loaded</returns>
        public static ControlTemplate LoadXamlImageFromResource(string resourcePath, Assembly resourceAssembly)
        {
            // Bad arguments return null rather than throwing, the same result as any load failure
            // below.
            if (string.IsNullOrEmpty(resourcePath))
                return null;
            if (resourceAssembly == null)
                return null;

            try
            {
                var cacheKey = GetCacheKey(resourcePath, resourceAssembly);
                ControlTemplate template;
                if (imageCache.TryGetValue(cacheKey, out template))
                    return template;

                const string namespaceString = @"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""";
                //This is obtained through Uri, rather than through the executing assembly name, as the type or services images may be loaded from the executing application,
                //  and cannot be guaranteed that its name will be Helpers - e.g. Lanmeno.Beltaro.NuGet.DevStudio. Instead we use the passed in resourceAssembly
                var assemblyName = resourceAssembly.GetName().Name;
                // Relative pack-style URI, e.g. "MyPlugin;component/PluginIcon.xaml".
                var imageUri = new Uri(string.Format("{0};component{1}", assemblyName, resourcePath), UriKind.Relative);
                using (var result = Application.GetResourceStream(imageUri).Stream)
                using (var reader = new StreamReader(result))
                {
                    //Convert the XAML into a complete control tempate, with the correct namespace string and end tags
                    var xaml = reader.ReadToEnd();
                    // The resource holds only the template's content. Its own default namespace
                    // declaration is stripped and placed once on the wrapper, so the result has a
                    // single default namespace.
                    var fullXaml = string.Format(
                        "<ControlTemplate {0}>{1}</ControlTemplate>",
                        namespaceString,
                        xaml.Replace(namespaceString, string.Empty));

                    template = XamlReader.Parse(fullXaml) as ControlTemplate;

                    // Only parsed templates are cached. A failed load is retried on the next call.
                    imageCache.Add(cacheKey, template);
                    return template;
                }
            }
            catch
            {
                // A missing resource or invalid XAML ends here, giving the null the summary
                // promises.
                return null;
            }
        }

        private static string GetCacheKey(string resourcePath, Assembly resourceAssembly)
        {
            // The full assembly name is part of the key, so the same path in two assemblies gets
            // separate entries.
            return resourcePath + resourceAssembly.FullName;
        }

        #endregion
    }
}
