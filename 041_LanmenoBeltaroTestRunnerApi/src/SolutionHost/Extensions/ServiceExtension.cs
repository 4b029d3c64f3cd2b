/*
 * Builds Service models from descriptors and computes a service's qualified path the same way
 * processes do, through its parent folder's path.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;
using Service = Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model.Service;
using ServiceDescriptor = Lanmeno.Beltaro.Runtime.Api.SolutionMetadata.ServiceDescriptor;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions;

internal static class ServiceExtension
{
    internal static string GetQualifiedPath(this Model.Service service, Model.Solution solution)
    {
        if (String.IsNullOrWhiteSpace(service.FolderId))
        {
            return service.Name;
        }

        // First throws if the service's FolderId names no folder in solution.Folders.
        var folder = solution.Folders.First((solutionFolder) => solutionFolder.Id == service.FolderId);

        return folder.GetQualifiedPath(solution) + QualifiedPath.delimiter + service.Name;
    }

    internal static Model.Service[] Create(this ServiceDescriptor[] serviceDescriptors)
    {
        // Every service starts inactive and not running, with ErrorMessage unset; Events come from
        // EventExtension already sorted by name, and the services themselves are then sorted by
        // name.
        return serviceDescriptors.Select
        (
            (service) => new Model.Service
            {
                Id = service.Id,
                FolderId = service.FolderId,
                Name = service.Name,
                WebQualifiedPath = service.WebQualifiedPath,
                ProviderName = service.ProviderName,
                IsActive = false,
                IsRunning = false,
                Events = EventExtension.Create(service.Events)
            }
        ).OrderBy((service) => service.Name).ToArray();
    }
}
