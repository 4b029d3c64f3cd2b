/*
 * Turns process descriptors into API events sorted by name. Each event wraps a Process built from
 * the same descriptor, including its input and output parameters mapped through ParameterHelper.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class EventHelper
    {
        /// <summary>
        /// The nested Process reuses the descriptor's Id and Name, so an event and its process
        /// share both values.
        /// </summary>
        internal static Event[] Create(ProcessDescriptor[] events)
        {
            return events
                .Select(@event => new Event
                {
                    Id = @event.Id,
                    Name = @event.Name,
                    Process = new Process
                    {
                        Id = @event.Id,
                        FolderId = @event.FolderId,
                        Name = @event.Name,
                        WebQualifiedPath = @event.WebQualifiedPath,
                        InputParameters = ParameterHelper.Create(@event.InputParameters),
                        OutputParameters = ParameterHelper.Create(@event.OutputParameters)
                    }
                })
                .OrderBy(@event => @event.Name)
                .ToArray();
        }
    }
}
