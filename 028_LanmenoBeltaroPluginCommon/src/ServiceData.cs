using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Holds all data required to recreate a non-standard service in Beltaro.
	/// </summary>
	public class ServiceData : IServiceData
	{
		private List<IPropertyData> properties = new List<IPropertyData>();
		/// <summary>
		/// Gets the property data for this service.
		/// </summary>
		public List<IPropertyData> Properties
		{
			get
			{
				return properties;
			}
		}
		/// <summary>
		/// A new dictionary is built on every read, and duplicate or null Ids throw at that point.
		/// </summary>
		IReadOnlyDictionary<string, IPropertyData> IServiceData.Properties =>
			new ReadOnlyDictionary<string, IPropertyData>(properties.ToDictionary(x => x.Id));

		private List<IEventData> events = new List<IEventData>();
		/// <summary>
		/// Gets the event data for this service.
		/// </summary>
		public List<IEventData> Events
		{
			get
			{
				return events;
			}
		}
		/// <summary>
		/// Events are keyed by Id; duplicate Ids throw when this dictionary is built.
		/// </summary>
		IReadOnlyDictionary<string, IEventData> IServiceData.Events =>
			new ReadOnlyDictionary<string, IEventData>(events.ToDictionary(x => x.Id));

		/// <summary>
		/// Gets or sets the version of the service that was used when this data was saved.
		/// </summary>
		public string Version { get; set; }
	}
}
