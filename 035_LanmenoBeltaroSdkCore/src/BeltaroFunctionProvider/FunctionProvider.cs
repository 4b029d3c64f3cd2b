using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    /// <summary>
    /// Represents a type that provides various information about a Function to the
    /// Beltaro host application.
    /// </summary>
    /// <remarks>
    /// This is the base class from which providers representing new Functions should
    /// inherit, as <see cref="BeltaroServiceProvider.ServiceProvider"/> is for Services.
    /// </remarks>
    public abstract class FunctionProvider : IFunctionProvider
    {
        /// <summary>
        /// Creates a new designer that starts from the provider's defaults.
        /// </summary>
        public abstract IFunctionDesigner CreateDesigner(IFunctionDesignerContext context);

        /// <summary>
        /// Creates a designer inflated with the supplied <paramref name="data"/>.
        /// </summary>
        public abstract IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context);

        /// <summary>
        /// Creates the code generator of the Function. By default the Function generates no code of its own.
        /// </summary>
        public virtual IFunctionCodeGenerator CreateCodeGenerator() => null;

        /// <summary>
        /// Gets the name of the Function; the type's short name by default.
        /// </summary>
        public virtual string Name => GetType().Name;

        /// <summary>
        /// Specifies keywords used when searching for Functions within Beltaro.
        /// </summary>
        public virtual string SearchKeywords => string.Empty;

        /// <summary>
        /// Specifies the category of the provider; empty by default.
        /// </summary>
        public virtual string Category => string.Empty;

        /// <summary>
        /// Responds to a change in the references known by the host. By default nothing changes and the same data is
        /// returned.
        /// </summary>
        public virtual IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context)
        {
            return data;
        }

        /// <summary>
        /// Updates the Function to the latest available version. By default there is no update: this returns false and
        /// leaves updatedData null.
        /// </summary>
        public virtual bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
        {
            updatedData = null;
            return false;
        }

        /// <summary>
        /// The host calls this with the context first; a null data asks for a fresh designer.
        /// </summary>
        IFunctionDesigner IFunctionProvider.CreateDesigner(IFunctionDesignerContext context, IFunctionData data)
        {
            if (data != null)
            {
                return CreateDesigner(data, context);
            }

            return CreateDesigner(context);
        }
    }
}
