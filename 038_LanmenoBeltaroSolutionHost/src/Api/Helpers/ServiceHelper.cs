/*
 * Maps service descriptors to API Service objects sorted by name. Each service's events are built
 * through EventHelper.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class ServiceHelper
    {
        /// <summary>
        /// IsActive and IsRunning always start as false here, and ErrorMessage is left unset.
        /// </summary>
        internal static Service[] Create(ServiceDescriptor[] serviceDescriptors)
        {
            return serviceDescriptors
                .Select(service => new Service
                {
                    Id = service.Id,
                    FolderId = service.FolderId,
                    Name = service.Name,
                    WebQualifiedPath = service.WebQualifiedPath,
                    ProviderName = service.ProviderName,
                    IsActive = false,
                    IsRunning = false,
                    Events = EventHelper.Create(service.Events)
                } )
                .OrderBy(service => service.Name)
                .ToArray();
        }
    }
}
