using System.Collections.Generic;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Holds all data required to recreate a non-standard service in Beltaro.
	/// </summary>
	public interface IServiceData
	{
		/// <summary>
		/// Gets the service's properties, keyed on property ID.
		/// </summary>
		IReadOnlyDictionary<string, IPropertyData> Properties { get; }

		/// <summary>
		/// Gets the service's events, keyed on event ID.
		/// </summary>
		IReadOnlyDictionary<string, IEventData> Events { get; }

		/// <summary>
		/// Gets the version of the service that was used when this data was saved.
		/// </summary>
		string Version { get; }
	}
}
