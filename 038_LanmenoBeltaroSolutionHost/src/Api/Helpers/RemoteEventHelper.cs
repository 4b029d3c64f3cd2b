using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Helper class to convert between arrays of event descriptors and remote events.
    /// </summary>
    internal static class RemoteEventHelper
    {
        /// <summary>
        /// Create an array of RemoteEvent instances from an array of EventDescriptor instances.
        /// </summary>
        /// <param name="events">Event descriptors to convert</param>
        /// <returns>Returns an array of equivalent remote events, sorted alphabetically</returns>
        internal static RemoteEvent[] Create(EventDescriptor[] events)
        {
            // Output is sorted by event name. A null Process on any descriptor throws, because the
            // code dereferences it without a check.
            return events.Select(@event => new RemoteEvent()
            {
                Id = @event.Id,
                Name = @event.Name,
                Process = new RemoteProcess()
                {
                    Id = @event.Process.Id,
                    ExposeAsWebService = @event.Process.ExposeAsWebService,
                    FolderID = @event.Process.FolderID,
                    Name = @event.Process.Name,
                    InputParameters = RemoteParameterHelper.Create(@event.Process.InputParameters),
                    OutputParameters = RemoteParameterHelper.Create(@event.Process.OutputParameters)
                }
            }).OrderBy(@event => @event.Name).ToArray();
        }
    }
}
