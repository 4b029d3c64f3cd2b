/*
 * Turns service descriptors from a compiled assembly into RemoteService objects sorted by name,
 * and finds a service's events by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    internal static class RemoteServiceHelper
    {
        internal static RemoteService[] Create(ServiceDescriptor[] serviceDescriptors, IEnumerable<IService> compiledServices)
        {
            // Each service starts inactive and not running. Its ServiceInfo comes from the first
            // compiled service with exactly the same name, and First throws if none matches.
            return serviceDescriptors.Select(service => new RemoteService()
            {
                Id = service.Id,
                FolderID = service.FolderID,
                Name = service.Name,
                ServiceType = service.ServiceTypeName,
                IsActive = false,
                IsRunning = false,
                Events = RemoteEventHelper.Create(service.Events),
                ServiceInfo = compiledServices.First(compiledService => compiledService.Name.Equals(service.Name)).GetServiceInfo()
            }).OrderBy(service => service.Name).ToArray();
        }

        internal static RemoteEvent FindEvent(this RemoteService service, string eventName)
        {
            // Matching ignores case under the invariant culture, and a missing event throws
            // instead of returning null.
            var remoteEvent = service.Events.FirstOrDefault(item => item.Name.Equals(eventName, StringComparison.InvariantCultureIgnoreCase));
            if (remoteEvent == null) throw new Exception($"Could not locate event [{eventName}] in service [{service.Name}].");
            return remoteEvent;
        }
    }
}
