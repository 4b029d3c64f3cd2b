/*
 * Picks a XAML icon template for plugins, item descriptors, functions, type references and CLR
 * types, each path ending in an ImageHelpers loader. The Function overload finds the descriptor
 * whose Type equals the function's component type and then defers to the ItemDescriptor or
 * PluginDescriptor overload, and the ITypeReference overload defers to the Type overload for
 * compiled types. Descriptor lookups throw when nothing matches, while type lookups fall back to
 * the generic type image.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.API.Model;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Extensions
{
    public static class ImageExtensions
    {
        public static ControlTemplate GetImageTemplate(this PluginDescriptor descriptor)
        {
            return ImageHelpers.LoadPluginXamlImage(descriptor.Assembly);
        }

        public static ControlTemplate GetImageTemplate(this ItemDescriptor descriptor)
        {
            // A custom icon path wins over the descriptor kind and is loaded as a resource from
            // the owning plugin's assembly.
            if (!string.IsNullOrEmpty(descriptor.CustomIconResourcePath))
            {
                return ImageHelpers.LoadXamlImageFromResource(descriptor.CustomIconResourcePath, descriptor.Plugin.Assembly);
            }
            else if (descriptor is TypeItemDescriptor)
            {
                return ImageHelpers.LoadTypeXamlImage();
            }
            else if (descriptor is FunctionItemDescriptor)
            {
                return ImageHelpers.LoadFunctionXamlImage();
            }
            else if (descriptor is ServiceItemDescriptor)
            {
                return ImageHelpers.LoadServiceXamlImage();
            }
            else
            {
                throw new NotSupportedException("Cannot retrieve image for descriptor of type \"" + descriptor.GetType().FullName + "\".");
            }
        }

        public static ControlTemplate GetImageTemplate(this Function function, ComponentManager componentManager)
        {
            // Functions are cast to ItemDescriptor so the three descriptor lists can be
            // concatenated, and the first whose Type equals the function's component type is
            // taken.
            var descriptor = (componentManager.Functions.Cast<ItemDescriptor>())
                .Concat(componentManager.Services)
                .Concat(componentManager.Types)
                .FirstOrDefault(i => i.Type.Equals(function.DomainItem.GetComponentType()));

            if (descriptor == null)
            {
                throw new Exception("Cannot determine plugin from type \"" + function.DomainItem.GetComponentType().FullName + "\".");
            }

            // Without a custom icon, the plugin-wide image is used instead of the per-kind
            // default.
            if (!string.IsNullOrEmpty(descriptor.CustomIconResourcePath))
            {
                return descriptor.GetImageTemplate();
            }
            else
            {
                return descriptor.Plugin.GetImageTemplate();
            }
        }

        public static ControlTemplate GetImageTemplate(this ITypeReference typeReference, ComponentManager componentManager)
        {
            if (typeReference.IsList)
            {
                // Every list shares the icon of the first built-in list type, or the generic type
                // image if there is none.
                return componentManager.BuiltInTypes.FirstOrDefault(x => x.TypeReference.IsList)?.GetImageTemplate() ?? ImageHelpers.LoadTypeXamlImage();
            }
            else if (typeReference.IsCompiled)
            {
                return typeReference.GetUnderlyingType().GetImageTemplate(componentManager);
            }
            else
            {
                return ImageHelpers.LoadTypeXamlImage();
            }
        }

        /// <summary>
        /// A null type has its own image; otherwise only compiled built-in types are searched,
        /// matched by exact Type equality, and anything unmatched gets the generic type image.
        /// </summary>
        public static ControlTemplate GetImageTemplate(this Type type, ComponentManager componentManager)
        {
            // Null type

            if (type == null)
            {
                return ImageHelpers.LoadNullTypeXamlImage();
            }

            // Built-in type

            return componentManager.BuiltInTypes
                .Where(x => x.TypeReference.IsCompiled)
                .FirstOrDefault(x => x.TypeReference.GetUnderlyingType() == type)
                ?.GetImageTemplate() ?? ImageHelpers.LoadTypeXamlImage();
        }
    }
}
