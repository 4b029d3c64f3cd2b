using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents an event to be raised from a code project
    /// </summary>
    [Serializable]
    public class EventDescriptor
    {
        /// <summary>
        /// Gets or sets the ID of the event
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the event
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the process descriptor of the event process
        /// </summary>
        public ProcessDescriptor Process { get; set; }
    }
}
