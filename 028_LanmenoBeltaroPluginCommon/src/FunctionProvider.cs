namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Base class for non-standard functions in Beltaro.
	/// </summary>
	public abstract class FunctionProvider : BaseProvider
	{
		/// <summary>
		/// Creates a new design session for this function.
		/// </summary>
		/// <param name="data">The data to initialize the session with.</param>
		/// <param name="context">
		/// Provides context information about the function and document while it is being designed in Beltaro.
		/// </param>
		public abstract FunctionDesigner CreateDesigner(IFunctionData data, IDesignerContext context);

		/// <summary>
		/// Creates a new design session for a new instance of this function.
		/// </summary>
		/// <param name="context">
		/// Provides context information about the function and document while it is being designed in Beltaro.
		/// </param>
		public abstract FunctionDesigner CreateDesigner(IDesignerContext context);

		/// <summary>
		/// Creates an instance of the code generation class for this function.
		/// </summary>
		/// <param name="data">The data to initialize the code generator with.</param>
		public abstract FunctionCodeGenerator CreateCodeGenerator(IFunctionData data);

		/// <summary>
		/// Updates the function data to reflect the current set of available references.
		/// </summary>
		/// <param name="data">The function data to update.</param>
		/// <param name="context">Provides information about the context in which the function is being used.</param>
		public virtual IFunctionData ReferencesChanged(IFunctionData data, IReferenceContext context) => data;

		/// <summary>
		/// Updates the function data to reflect the latest version of this function.
		/// </summary>
		/// <param name="data">The function data to update.</param>
		/// <param name="context">Provides information about the context in which the function is being used.</param>
		/// <param name="updatedData">Sets the updated data, if an update was necessary.</param>
		/// <returns>True if the data was updated to reflect the latest version, otherwise false.</returns>
		public virtual bool TryUpdateToLatestVersion(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
		{
			// The default means data never needs upgrading; callers must ignore updatedData when
			// false is returned.
			updatedData = null;
			return false;
		}
	}
}
