namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Base class for non-standard services in Beltaro.
	/// </summary>
	public abstract class ServiceProvider : BaseProvider
	{
		/// <summary>
		/// Creates a new design session for this service.
		/// </summary>
		/// <param name="data">The data to initialize the session with.</param>
		/// <param name="context">
		/// Provides context information about the service and document while it is being designed in Beltaro.
		/// </param>
		public abstract ServiceDesigner CreateDesigner(IServiceData data, IDesignerContext context);

		/// <summary>
		/// Creates a new design session for a new instance of this service.
		/// </summary>
		/// <param name="context">
		/// Provides context information about the service and document while it is being designed in Beltaro.
		/// </param>
		public abstract ServiceDesigner CreateDesigner(IDesignerContext context);

		/// <summary>
		/// Creates an instance of the code generation class for this service.
		/// </summary>
		public abstract ServiceCodeGenerator CreateCodeGenerator();

		/// <summary>
		/// Updates the service data to reflect the current set of available references.
		/// </summary>
		/// <param name="data">The service data to update.</param>
		/// <param name="context">Provides information about the context in which the service is being used.</param>
		public virtual IServiceData ReferencesChanged(IServiceData data, IReferenceContext context) => data;

		/// <summary>
		/// Updates the service data to reflect the latest version of this service.
		/// </summary>
		/// <param name="data">The service data to update.</param>
		/// <param name="context">Provides information about the context in which the service is being used.</param>
		/// <param name="updatedData">Sets the updated data, if an update was necessary.</param>
		/// <returns>True if the data was updated to reflect the latest version, otherwise false.</returns>
		public virtual bool TryUpdateToLatestVersion(IServiceData data, IUpdateContext context, out IServiceData updatedData)
		{
			// The default reports that no update is needed and sets updatedData to null.
			updatedData = null;
			return false;
		}
	}
}
