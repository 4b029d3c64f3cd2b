/*
 * Turns service event descriptors into Event models, each wrapping a Process built from the same
 * descriptor, and returns them ordered by name; ServiceExtension.Create uses it to fill each
 * service's event list.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using ProcessDescriptor = Lanmeno.Beltaro.Runtime.Api.SolutionMetadata.ProcessDescriptor;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;

internal static class EventExtension
{
    internal static Model.Event[] Create(ProcessDescriptor[] events)
    {
        return events.Select
        (
            (@event) => new Model.Event
            {
                Id = @event.Id,
                Name = @event.Name,
                Process = new Model.Process
                {
                    Id = @event.Id,
                    FolderId = @event.FolderId,
                    Name = @event.Name,
                    WebQualifiedPath = @event.WebQualifiedPath,
                    InputParameters = ParameterExtension.Create(@event.InputParameters),
                    OutputParameters = ParameterExtension.Create(@event.OutputParameters)
                }
            }
        ).OrderBy((@event) => @event.Name).ToArray();
    }
}
