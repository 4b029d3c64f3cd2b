/*
 * Describes a type item: it reuses the function descriptor setup and adds a type reference, which
 * decides whether the item is generic and so which help link it gets.
 */
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Descriptor for a type.
    /// </summary>
    public class TypeItemDescriptor : FunctionItemDescriptor
    {
        internal TypeItemDescriptor(ITypeProvider provider, PluginDescriptor plugin)
            : base(provider, plugin)
        {
            // Created once here from the factory obtained through Resolver; IsGeneric and HelpUrl
            // read it later.
            TypeReference = provider.CreateTypeReference(Resolver.Get<ITypeReferenceFactory>());
        }

        /// <summary>
        /// The type reference for this type.
        /// </summary>
        public ITypeReference TypeReference { get; }

        /// <inheritdoc />
        public override bool IsGeneric => TypeReference.IsGenericType;

        /// <inheritdoc />
        public override string HelpUrl => ItemHelpUrl.Create(Plugin.Title, Category, Name, IsGeneric);
    }
}
