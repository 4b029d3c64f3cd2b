using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroServiceProvider
{
    /// <summary>
    /// Represents a type that provides various information about a Service to the
    /// Beltaro host application.
    /// </summary>
    /// <remarks>
    /// This is the base class from which providers representing new Services should
    /// inherit. It exposes the platform functionality that is specifically related
    /// to Services.
    /// </remarks>
    public abstract class ServiceProvider : IServiceProvider
    {
        /// <summary>
        /// Creates an instance of a <see cref="IServiceDesigner"/> that represents the
        /// current provider.
        /// </summary>
        /// <remarks>
        /// This method is called by the Beltaro host application in order to obtain
        /// an instance of a <see cref="IServiceDesigner"/> which it can use to present
        /// the Service's designer to the Developer.
        /// </remarks>
        /// <returns>
        /// A new instance of a type that implements <see cref="IServiceDesigner"/>.
        /// </returns>
        /// <param name="context">
        /// A <see cref="IServiceDesignerContext">context</see> object that contains
        /// contextual information about the state of the Beltaro host application.
        /// </param>
        public abstract IServiceDesigner CreateDesigner(IServiceDesignerContext context);

        /// <summary>
        /// Creates an instance of a <see cref="IServiceDesigner"/> that represents the
        /// current provider.
        /// </summary>
        /// <remarks>
        /// This method is called by the Beltaro host application in order to obtain
        /// an instance of a <see cref="IServiceDesigner"/> which it can use to present
        /// the Service's designer to the Developer. This particular overload inflates
        /// the <see cref="IServiceDesigner"/> with the supplied <paramref name="data"/>.
        /// </remarks>
        /// <param name="data">
        /// A <see cref="IServiceData"/> object representing an existing instance of
        /// the Service that will inflate the returned <see cref="IServiceDesigner"/>.
        /// </param>
        /// <param name="context">
        /// A <see cref="IServiceDesignerContext">context</see> object that contains
        /// contextual information about the state of the Beltaro host application.
        /// </param>
        /// <returns>
        /// A new instance of a type that implements <see cref="IServiceDesigner"/>.
        /// </returns>
        public abstract IServiceDesigner CreateDesigner(IServiceData data, IServiceDesignerContext context);

        /// <summary>
        /// Creates an instance of a <see cref="IServiceCodeGenerator"/> that represents
        /// the current provider.
        /// </summary>
        /// <remarks>
        /// This method is called by the Beltaro host application in order to obtain
        /// an instance of a <see cref="IServiceCodeGenerator"/> which it can use to
        /// build and call the Service code that this provider represents.
        /// </remarks>
        /// <returns>
        /// A new instance of a type that implements <see cref="IServiceCodeGenerator"/>.
        /// </returns>
        public abstract IServiceCodeGenerator CreateCodeGenerator();

        /// <summary>
        /// Gets the name of the Service that this provider represents.
        /// </summary>
        /// <remarks>
        /// This uses the type's short name by default but can be overridden.
        /// </remarks>
        /// <returns>
        /// The short type name of the current provider.
        /// </returns>
        public virtual string Name => GetType().Name;

        /// <summary>
        /// Specifies keywords used when searching for Services within Beltaro.
        /// </summary>
        public virtual string SearchKeywords => string.Empty;

        /// <summary>
        /// Specifies the category of the provider.
        /// </summary>
        /// <remarks>
        /// A Service may provide a category which is then used in the hierarchical
        /// representation of Services. By default, the category is empty.
        /// </remarks>
        public virtual string Category => string.Empty;

        /// <summary>
        /// Responds to a change in the Service's references.
        /// </summary>
        /// <remarks>
        /// This method is invoked when something changes in the set of references
        /// known by the Beltaro host application. If the changed functionality does not
        /// affect the provider, the method can simply return the data without doing
        /// any updates, as is done by default. If the Service changes the data, then
        /// it can return an instance of <paramref name="data"/> with the updated
        /// properties.
        /// </remarks>
        /// <returns>
        /// The updated instance of the <see cref="IServiceData"/>.
        /// </returns>
        /// <param name="data">
        /// The current data of the <see cref="IServiceProvider"/> being processed.
        /// </param>
        /// <param name="context">
        /// The <see cref="IReferenceContext">context</see> object describing the
        /// change to the set of references.
        /// </param>
        public virtual IServiceData ReferencesChanged(IServiceData data, IReferenceContext context)
        {
            // Returning the same instance tells the host nothing changed; an override that edits
            // properties should return data carrying the updated values.
            return data;
        }

        /// <summary>
        /// Updates the Service to the latest available version.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the Service was updated; otherwise <c>false</c>.
        /// </returns>
        /// <param name="data">
        /// The data representing the instance of the Service.
        /// </param>
        /// <param name="context">
        /// The <see cref="IUpdateContext">context</see> object describing the Service's
        /// environment.
        /// </param>
        /// <param name="updatedData">
        /// The data representing the updated instance of the Service.
        /// </param>
        public virtual bool TryUpdateToLatestVersion(IServiceData data, IUpdateContext context, out IServiceData updatedData)
        {
            // The out parameter must be assigned on every path, so the default reports no update
            // and leaves updatedData null; callers should read updatedData only when this returns
            // true.
            updatedData = null;
            return false;
        }

        /// <summary>
        /// The host calls this explicit implementation with the context first; it routes a null
        /// data to the fresh-designer overload and anything else to the inflating one, so overrides
        /// never see a null data through this path.
        /// </summary>
        IServiceDesigner IServiceProvider.CreateDesigner(IServiceDesignerContext context, IServiceData data)
        {
            if (data != null)
            {
                // Argument order is swapped here to match the abstract overload, which takes data
                // before context.
                return CreateDesigner(data, context);
            }

            // With no existing data the designer starts from the provider's defaults.
            return CreateDesigner(context);
        }
    }
}
