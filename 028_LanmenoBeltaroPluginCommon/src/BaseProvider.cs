namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Base class for implementing custom services and functions
	/// that do not need a visible icon (for example drag and drop functionality).
	/// </summary>
	public abstract class BaseProvider
	{
		/// <summary>
		/// Gets the name of the service or function, which should be unique
		/// within the category in which it will be displayed in Beltaro.
		/// </summary>
		public virtual string Name
		{
			get
			{
				// The runtime type name is used, so a subclass gets its own class name without
				// overriding, and renaming the class changes the name.
				return GetType().Name;
			}
		}

		/// <summary>
		/// Gets the search keywords to use in the filter on toolbox functions
		/// within Beltaro Server Explorer. This can contain multiple words separated by spaces.
		/// The search keywords could be used to find matches which are not included in the
		/// function name or category.
		/// </summary>
		public virtual string SearchKeywords { get; }

		/// <summary>
		/// Gets the category under which the service or function will be
		/// displayed in Beltaro. This can contain subcategories separated by forward slashes.
		/// </summary>
		public virtual string Category { get; }
	}
}
