using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroProperties
{
    /// <summary>
    /// Provides extension methods for use with the various context interfaces.
    /// </summary>
    /// <remarks>
    /// These extensions are primarily used to simplify the creation of data
    /// used to update the component state.
    /// </remarks>
    public static class ContextExtensions
    {
        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IUpdateContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="type">
        /// The type of the underlying property that could be the target of the created
        /// property data.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IUpdateContext context, string id, System.Type type, ValueUseOption valueUsage, object value)
        {
            // The System.Type is turned into a compiled type reference through the context's own
            // factory, so the reference belongs to the same host session as the context.
            ITypeReference typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            // Property data is immutable in ID and value usage once built; only the type reference
            // and value can be reassigned later.
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IReferenceContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="type">
        /// The type of the underlying property that could be the target of the created
        /// property data.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IReferenceContext context, string id, System.Type type, ValueUseOption valueUsage, object value)
        {
            // Same as the update-context overload; only the source of the type reference factory
            // differs.
            ITypeReference typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IDesignerContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="type">
        /// The type of the underlying property that could be the target of the created
        /// property data.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IDesignerContext context, string id, System.Type type, ValueUseOption valueUsage, object value)
        {
            // Same as the other System.Type overloads, using the designer context's factory.
            ITypeReference typeReference = context.TypeReferenceFactory.CreateCompiled(type);
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type reference, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IDesignerContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="typeReference">
        /// The type reference.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IDesignerContext context, string id, ITypeReference typeReference, ValueUseOption valueUsage, object value)
        {
            // The context is not used when a type reference is already supplied; the parameter
            // exists so the call reads the same across all three context kinds.
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type reference, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IReferenceContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="typeReference">
        /// The type reference.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IReferenceContext context, string id, ITypeReference typeReference, ValueUseOption valueUsage, object value)
        {
            // The context is unused here; the supplied type reference is stored as given.
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that represents the specified ID,
        /// type reference, value usage, and value.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IUpdateContext">context</see> object.
        /// </param>
        /// <param name="id">
        /// The ID of the new property data.
        /// </param>
        /// <param name="typeReference">
        /// The type reference.
        /// </param>
        /// <param name="valueUsage">
        /// The intended value usage of the underlying property that could be the target
        /// of the created property data.
        /// </param>
        /// <param name="value">
        /// The value of the new property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IUpdateContext context, string id, ITypeReference typeReference, ValueUseOption valueUsage, object value)
        {
            // The context is unused here; the supplied type reference is stored as given.
            return new PropertyData(id, typeReference, valueUsage, value);
        }

        /// <summary>
        /// Creates a new property data object that matches the specified property.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IDesignerContext">context</see> object.
        /// </param>
        /// <param name="property">
        /// The property that will be the target of the created property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IDesignerContext context, IDesignerProperty property)
        {
            // Copies the property's current ID, type reference, value usage and value, so later
            // edits to the property do not reach the returned data unless the value object itself
            // is shared and mutated.
            return context.CreatePropertyData(property.Id, property.TypeReference, property.ValueUsage, property.Value);
        }

        /// <summary>
        /// Creates a new property data object that matches the specified property.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IReferenceContext">context</see> object.
        /// </param>
        /// <param name="property">
        /// The property that will be the target of the created property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IReferenceContext context, IDesignerProperty property)
        {
            // Snapshot of the property's current state; see the designer-context overload.
            return context.CreatePropertyData(property.Id, property.TypeReference, property.ValueUsage, property.Value);
        }

        /// <summary>
        /// Creates a new property data object that matches the specified property.
        /// </summary>
        /// <returns>
        /// An instance of a type that implements
        /// <see cref="IPropertyData">IPropertyData</see>.
        /// </returns>
        /// <param name="context">
        /// The <see cref="IUpdateContext">context</see> object.
        /// </param>
        /// <param name="property">
        /// The property that will be the target of the created property data.
        /// </param>
        public static IPropertyData CreatePropertyData(this IUpdateContext context, IDesignerProperty property)
        {
            // Snapshot of the property's current state; see the designer-context overload.
            return context.CreatePropertyData(property.Id, property.TypeReference, property.ValueUsage, property.Value);
        }
    
        /// <summary>
        /// Creates a designer property that holds the given property data.
        /// </summary>
        public static DesignerProperty CreateProperty(this IDesignerContext context, IPropertyData data)
        {
            return new DesignerProperty(data.Id, data.TypeReference, data.ValueUsage, data.Value);
        }

        /// <summary>
        /// Creates a designer property; its display name starts equal to its id.
        /// </summary>
        public static DesignerProperty CreateProperty(this IDesignerContext context, string id, ITypeReference typeReference, ValueUseOption valueUsage, object defaultValue)
        {
            return new DesignerProperty(id, typeReference, valueUsage, defaultValue);
        }
    }
}
