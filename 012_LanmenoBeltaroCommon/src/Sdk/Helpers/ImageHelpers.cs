using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    public static class ImageHelpers
    {
        /// <summary>
        /// Loads an icon from a resource path.
        /// </summary>
        public static ImageSource LoadIconFromResource(string iconResourcePath, Assembly resourceAssembly = null)
        {
            if (string.IsNullOrEmpty(iconResourcePath)) return null;

            try
            {
                return new BitmapImage(
                    iconResourcePath.StartsWith("pack")
                    ? new Uri(iconResourcePath)
                    : new Uri(string.Format("pack://application:,,,/{0};component{1}", resourceAssembly.GetName().Name, iconResourcePath)));
            }
            catch
            {
                // Any failure here, including a null resourceAssembly with a relative path,
                // returns null instead of throwing.
                return null;
            }
        }

        /// <summary>
        /// Loads a Xaml image from the default location for a given <see cref="Type"/>.
        /// </summary>
        public static ControlTemplate LoadXamlImageFromDefaultLocationForType(Type itemType)
        {
            // Expects a resource named after the type at the assembly root, so type Foo maps to
            // "/Foo.xaml".
            return LoadXamlImageFromResource(string.Format("/{0}.xaml", itemType.Name), itemType.Assembly);
        }

        /// <summary>
        /// Loads a Xaml image from a resource path.
        /// </summary>
        public static ControlTemplate LoadXamlImageFromResource(string resourcePath, Assembly resourceAssembly)
        {
            if (string.IsNullOrEmpty(resourcePath)) return null;
            if (resourceAssembly == null) return null;

            try
            {
                // Need to strip out the default namespace as the Xaml will
                // be parsed inside another ControlTemplate tag
                string xmlnsDeclaration = "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"";
                using (Stream stream = Application.GetResourceStream(new Uri(string.Format("{0};component{1}", resourceAssembly.GetName().Name, resourcePath), UriKind.Relative)).Stream)
                using (StreamReader reader = new StreamReader(stream))
                {
                    var resourceContents = reader.ReadToEnd();
                    // Only the exact default-namespace text is removed. Other declarations, such
                    // as x:, stay in the file's content.
                    return XamlReader.Parse(
                        string.Format("<ControlTemplate {0}>{1}</ControlTemplate>", xmlnsDeclaration, resourceContents.Replace(xmlnsDeclaration, String.Empty))) as ControlTemplate;
                }
            }
            catch
            {
                // A missing resource makes Stream throw on null, and this lands here with parse
                // errors, giving null.
                return null;
            }
        }
    }
}
