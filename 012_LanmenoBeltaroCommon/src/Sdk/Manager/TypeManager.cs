/*
 * Builds the list of visible type descriptors and a cache of icon templates, then picks an icon
 * for a Type, TypeInfo or ITypeReference. The cache is keyed either by assembly-qualified type
 * name or by fixed keys. Load must run first: it fills both the descriptor list and the cache,
 * including the object-type icon that every cache miss falls back to. Each GetIcon overload
 * reduces its argument to a cache key and reads it through GetIconFromCache. The ITypeReference
 * overload also adds icons for resource types lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.SDK.Interfaces.System.Functions;
using Lanmeno.Beltaro.Common.SDK.System.Functions;
using Lanmeno.Beltaro.Plugin.Common;

using AppDomain = System.AppDomain;
using Assembly = System.Reflection.Assembly;

namespace Lanmeno.Beltaro.Common.SDK.Manager
{
    /// <summary>
    /// A class that manages types in Beltaro.
    /// </summary>
    public class TypeManager
    {
        /// <summary>
        /// Fixed keys for icons with no single CLR type; they share the cache with
        /// assembly-qualified type names.
        /// </summary>
        private const string nullKey = "NullType";
        private const string listKey = "ListType";
        private const string generatedKey = "GeneratedType";
        private const string objectKey = "ObjectType";
        private const string unknownKey = "UnknownType";

        private Dictionary<string, ControlTemplate> iconCache;
        /// <summary>
        /// Used only to locate the assembly whose exported types Load scans.
        /// </summary>
        private const string booleanTypeAssemblyQualifiedName = "Lanmeno.Beltaro.Components.Standard.Types.BooleanType, Lanmeno.Beltaro.Components.Standard, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeManager"/> class.
        /// </summary>
        public TypeManager()
        {
            this.iconCache = new Dictionary<string, ControlTemplate>();

            this.Types = new ItemDescriptors<BeltaroTypeDescriptor>();
        }

        /// <summary>
        /// Gets or sets the types available in Beltaro.
        /// </summary>
        public ItemDescriptors<BeltaroTypeDescriptor> Types { get; private set; }

        /// <summary>
        /// Get an icon for a certain type info.
        /// </summary>
        public ControlTemplate GetIcon(TypeInfo typeInfo)
        {
            if (!typeInfo.IsKnownType) return GetIconFromCache(unknownKey);

            return GetIcon(typeInfo.Type);
        }

        /// <summary>
        /// Gets the icon for a type.
        /// </summary>
        public ControlTemplate GetIcon(Type type)
        {
            string typeKey = nullKey;

            if (type != null)
            {
                typeKey = type.AssemblyQualifiedName;

                // The IList check runs before the numeric checks. Short, int and long share the
                // long icon and float uses the double icon, so typeof(int) resolves to
                // typeof(long).AssemblyQualifiedName.
                if (type.GetInterface("IList") != null) typeKey = listKey;
                else if (type == typeof(short) || type == typeof(int) || type == typeof(long)) typeKey = typeof(long).AssemblyQualifiedName;
                else if (type == typeof(float)) typeKey = typeof(double).AssemblyQualifiedName;
            }

            return GetIconFromCache(typeKey);
        }

        /// <summary>
        /// Gets the icon for a type reference.
        /// </summary>
        public ControlTemplate GetIcon(ITypeReference type)
        {
            if (type.IsResource)
            {
                string key = type.GetUnderlyingType().AssemblyQualifiedName;
                // The ?? fallback reads the object icon only when no XAML image is found for the
                // type; once the key is cached, later calls skip the load.
                if (!iconCache.ContainsKey(key)) iconCache.Add(key, ImageHelpers.LoadXamlImageFromDefaultLocationForType(type.GetUnderlyingType()) ?? iconCache[objectKey]);
                return GetIconFromCache(key);
            }
            else if (type.IsCompiled) return GetIcon(type.GetUnderlyingType());
            else if (type.IsList) return GetIconFromCache(listKey);
            else if (type.IsGenerated) return GetIconFromCache(generatedKey);

            // A reference that is not a resource, compiled, list or generated type gets no icon at
            // all.
            return null;
        }

        /// <summary>
        /// Loads the types available in Beltaro.
        /// </summary>
        public void Load()
        {
            this.iconCache.Clear();
            this.Types.Clear();

            // If the name cannot be resolved, Type.GetType returns null and Assembly.GetAssembly
            // throws. Each non-abstract exported ITypeFunctionProvider is then created through its
            // parameterless constructor.
            Type[] types = Assembly.GetAssembly(Type.GetType(booleanTypeAssemblyQualifiedName))
                                   .GetExportedTypes().Where(type => typeof(ITypeFunctionProvider).IsAssignableFrom(type) && !type.IsAbstract).ToArray();
            foreach (Type type in types)
            {
                FunctionProvider provider = Activator.CreateInstance(type) as FunctionProvider;
                if (provider == null) throw new Exception("Type must inherit from FunctionProvider.");

                ITypeFunctionProvider functionProvider = provider as ITypeFunctionProvider;
                // Hidden providers still get an icon cached below. Types.Add skips a descriptor
                // whose type full name is already present.
                if (functionProvider.IsVisible) this.Types.Add(new BeltaroTypeDescriptor(provider, functionProvider.ImageTemplate, functionProvider.TypeReference));

                AddIconToCache(functionProvider);
            }

            // These three are added after the scan. GetIconFromCache needs the object icon as its
            // fallback, so calling GetIcon before Load throws KeyNotFoundException.
            this.iconCache.Add(nullKey, ImageHelpers.LoadXamlImageFromResource(@"/Resources/NullType.xaml", typeof(TypeManager).Assembly));
            this.iconCache.Add(objectKey, ImageHelpers.LoadXamlImageFromResource(@"/Resources/ObjectType.xaml", typeof(TypeManager).Assembly));
            this.iconCache.Add(unknownKey, ImageHelpers.LoadXamlImageFromResource(@"/Resources/UnknownType.xaml", typeof(TypeManager).Assembly));
        }

        private void AddIconToCache(ITypeFunctionProvider provider)
        {
            string typeKey = null;
            ITypeReference typeReference = provider.TypeReference;
            if (typeReference.IsCompiled) typeKey = typeReference.GetUnderlyingType().AssemblyQualifiedName;
            else if (typeReference.IsList) typeKey = listKey;
            else if (typeReference.IsGenerated) typeKey = generatedKey;
            if (typeKey == null) throw new Exception("Cannot determine type from provider.");

            // Dictionary.Add throws if two providers resolve to the same key, for example two list
            // providers that both map to listKey.
            this.iconCache.Add(typeKey, provider.ImageTemplate);
        }

        private ControlTemplate GetIconFromCache(string key)
        {
            ControlTemplate image;
            if (iconCache.TryGetValue(key, out image)) return image;

            // Any key not cached, including unseen assembly-qualified names, gets the generic
            // object icon.
            return iconCache[objectKey];
        }
    }
}
