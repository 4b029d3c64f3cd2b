using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Provides a design interface for editing a non-standard service in Beltaro.
	/// </summary>
	public abstract class ServiceDesigner : ComponentDesigner
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="ServiceDesigner"/> class.
		/// </summary>
		/// <param name="context">
		/// Provides context information about the service and document while it is being designed in Beltaro.
		/// </param>
		protected ServiceDesigner(IDesignerContext context) : base(context)
		{
			// The events collection is wired before loading so that loaded events raise the Events
			// change notification.
			Events = new EventCollection();
			Events.CollectionChanged += Events_CollectionChanged;
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="ServiceDesigner"/> class,
		/// populating it with previously stored service data.
		/// </summary>
		/// <param name="data">The data to load into the design session.</param>
		/// <param name="context">
		/// Provides context information about the service and document while it is being designed in Beltaro.
		/// </param>
		protected ServiceDesigner(IServiceData data, IDesignerContext context) : this(context)
		{
			// Version is loaded first so overridden initializers can depend on it.
			InitializeVersion(data.Version);
			InitializeProperties(data.Properties);
			InitializeEvents(data.Events);
		}

		/// <summary>
		/// Gets the collection of events for this service.
		/// </summary>
		public EventCollection Events { get; private set; }

		#region Save

		/// <summary>
		/// Gets the service data to be used when saving this service.
		/// </summary>
		/// <returns>The service data.</returns>
		public virtual IServiceData GetServiceData()
		{
			ServiceData serviceData = new ServiceData();
			// Unlike GetFunctionData, the live property and event objects are stored directly
			// instead of snapshot copies, so later edits show up in the returned data.
			serviceData.Properties.AddRange(Properties);
			serviceData.Events.AddRange(Events);
			serviceData.Version = Version ?? string.Empty;
			return serviceData;
		}

		#endregion

		#region Init

		/// <summary>
		/// Initializes the service based on the events that have been loaded.
		/// </summary>
		/// <param name="events">The saved event data to use.</param>
		protected virtual void InitializeEvents(IReadOnlyDictionary<string, IEventData> events)
		{
			// Order follows the dictionary's enumeration, which may differ from the order in which
			// the events were saved.
			foreach (IEventData item in events.Values)
			{
				Events.Add(new Event(item));
			}
		}

		#endregion

		private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("Events");
		}
	}
}
