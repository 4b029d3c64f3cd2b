/*
 * Picks the XAML image template shown for plugins, item descriptors, functions, type references
 * and CLR types. Each overload narrows its input toward a descriptor or plugin and ends in an
 * ImageHelpers loader. An icon resource path on a descriptor wins; otherwise a per-kind default is
 * used. Type references and types are matched against the plugin manager's standard types, with
 * the generic type image as the fallback when nothing matches.
 */
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System;
using System.Linq;
using System.Windows.Controls;

namespace Lanmeno.IxnoTo.Api.Extensions
{
    public static class ImageExtensions
    {
        public static ControlTemplate GetImageTemplate(this PluginDescriptor descriptor)
        {
            return ImageHelpers.LoadPluginXamlImage(descriptor.Assembly);
        }

        public static ControlTemplate GetImageTemplate(this ItemDescriptor descriptor)
        {
            if (!string.IsNullOrEmpty(descriptor.IconResourcePath))
                return ImageHelpers.LoadXamlImageFromResource(descriptor.IconResourcePath, descriptor.Plugin.Assembly);

            // Only type, function and service descriptors have built-in images; any other
            // descriptor kind without an icon path reaches the NotSupportedException below.
            switch (descriptor)
            {
                case var _ when descriptor is TypeItemDescriptor:
                    {
                        return ImageHelpers.LoadTypeXamlImage();
                    }
                case var _ when descriptor is FunctionItemDescriptor:
                    {
                        return ImageHelpers.LoadFunctionXamlImage();
                    }
                case var _ when descriptor is ServiceItemDescriptor:
                    {
                        return ImageHelpers.LoadServiceXamlImage();
                    }
            }
            throw new NotSupportedException($@"Cannot retrieve image for descriptor of type ""{descriptor.GetType().FullName}"".");
        }

        public static ControlTemplate GetImageTemplate(this Function function, PluginManager pluginManager)
        {
            // Searches functions, then services, then types, and takes the first descriptor whose
            // Type equals the function's component type, so an earlier collection wins when a type
            // appears in more than one.
            var descriptor = pluginManager.Functions.Cast<ItemDescriptor>()
                .Concat(pluginManager.Services)
                .Concat(pluginManager.Types)
                .FirstOrDefault(i => i.Type.Equals(function.DomainItem.GetComponentType()));

            if (descriptor == null)
                throw new Exception($@"Cannot determine plugin from type ""{function.DomainItem.GetComponentType().FullName}"".");

            // Without an icon path this falls back to the owning plugin's image, not to the
            // per-kind default that the ItemDescriptor overload would return.
            if (!string.IsNullOrEmpty(descriptor.IconResourcePath))
                return descriptor.GetImageTemplate();
            else
                return descriptor.Plugin.GetImageTemplate();
        }

        public static ControlTemplate GetImageTemplate(this ITypeReference typeReference, PluginManager pluginManager)
        {
            if (typeReference == null)
                return ImageHelpers.LoadNullTypeXamlImage();

            // Lists use the image of the first standard type that is a list; if none is
            // registered, the generic type image is used.
            if (typeReference.IsList)
                return pluginManager.StandardTypes.FirstOrDefault(x => x.TypeReference.IsList)?.GetImageTemplate() ?? ImageHelpers.LoadTypeXamlImage();

            // Compiled references go on to the System.Type overload; non-compiled ones fall
            // through to the generic type image.
            if (typeReference.IsCompiled)
                return typeReference.GetUnderlyingType().GetImageTemplate(pluginManager);

            return ImageHelpers.LoadTypeXamlImage();
        }

        public static ControlTemplate GetImageTemplate(this System.Type type, PluginManager pluginManager)
        {
            if (type == null)
                return ImageHelpers.LoadNullTypeXamlImage();

            return pluginManager.StandardTypes.Where(x => x.TypeReference.IsCompiled).FirstOrDefault(x => x.TypeReference.GetUnderlyingType() == type)?.GetImageTemplate() ?? ImageHelpers.LoadTypeXamlImage();
        }
    }
}
