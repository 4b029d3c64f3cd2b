using System;

namespace Lanmeno.Beltaro.Plugin.Common
{
	/// <summary>
	/// Exposes the type of service, the name of the service event that is being handled,
	/// and the data to be passed to the service event.
	/// </summary>
	public class ServiceEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs a new <see cref="ServiceEventArgs"/> class.
		/// </summary>
		/// <param name="name">The name for the event.</param>
		/// <param name="data">The event data.</param>
		public ServiceEventArgs(string name, object data)
		{
			// A null, empty or whitespace-only name is rejected, so handlers can rely on a usable
			// Name.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new Exception("ServiceEventArgs must have a valid name.");
			}
			Name = name;
			Data = data;
			// Outcome is never null; handlers fill in Result or ProcessError on this shared
			// instance.
			Outcome = new EventOutcome();
		}

		/// <summary>
		/// Gets the name of the service event that is being handled.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the data to be passed to the service event.
		/// </summary>
		public object Data { get; private set; }

		/// <summary>
		/// Gets the result of the event processing.
		/// </summary>
		public EventOutcome Outcome { get; private set; }
		
		/// <summary>
		/// Describes the processing outcome when an event is processed.
		/// </summary>
		public class EventOutcome
		{
			/// <summary>
			/// Gets or sets the output (result) of the event processing.
			/// </summary>
			public object Result { get; set; }

			/// <summary>
			/// If event processing encounters an error, this should be set to the corresponding exception.
			/// </summary>
			public Exception ProcessError { get; set; }
		}
	}
}
