/*
 * Builds breadcrumb trails for services, processes and service events inside a solution, ordered
 * from the root down. Every trail comes from the folder walk in the string overload, which climbs
 * FolderId links to the root and then adds the solution. A process id that is not found in
 * solution.Processes is treated as an event, and its owning service is appended after the folder
 * chain.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Server.Api.Model;

namespace Lanmeno.Beltaro.Server.Core.Helpers
{
    internal static class BreadcrumbHelpers
    {
        public static BreadcrumbInfoItem[] Breadcrumb(this Service service, Solution solution)
        {
            return Breadcrumb(service.FolderId, solution);
        }

        public static BreadcrumbInfoItem[] Breadcrumb(this Process process, Solution solution)
        {
            IEnumerable<Process> channelProcesses = from remoteProcess in solution.Processes
                where remoteProcess.Id == process.Id
                select remoteProcess;

            // A process id listed in solution.Processes uses its own folder; any other id is
            // looked up among the events of the services.
            return channelProcesses.Any() 
                ? Breadcrumb(process.FolderId, solution) 
                : BreadcrumbForEvent(process, solution);
        }

        private static BreadcrumbInfoItem[] BreadcrumbForEvent(Process process, Solution solution)
        {
            // Single throws when no service holds an event with this id, or when more than one
            // pairing matches, including a single service that lists the id twice.
            var service = (from remoteService in solution.Services from remoteEvent in remoteService.Events
                where remoteEvent.Id == process.Id
                select remoteService).Single();
            return Breadcrumb(solution, service);
        }

        private static BreadcrumbInfoItem[] Breadcrumb(Solution solution, Service service)
        {
            var breadcrumbInfo = Breadcrumb(service.FolderId, solution);
            return breadcrumbInfo.Concat(new [] { new BreadcrumbInfoItem(service.Id, service.Name, ItemType.Service) }).ToArray();
        }

        private static BreadcrumbInfoItem[] Breadcrumb(string itemFolderId, Solution solution)
        {
            var breadcrumbInfo = new List<BreadcrumbInfoItem>();

            var folderId = itemFolderId;
            // Example: an item in folder B, whose FolderId is A, with A at the root, adds B, then
            // A, then the solution, and Reverse yields Solution, A, B. Single throws if a folder
            // id is missing from solution.Folders.
            while (!string.IsNullOrEmpty(folderId))
            {
                var folder = solution.Folders.Single(f => f.Id == folderId);
                breadcrumbInfo.Add(new BreadcrumbInfoItem(folder.Id, folder.Name, ItemType.Folder));
                folderId = folder.FolderId;
            }

            // The solution entry uses its name as its id as well.
            breadcrumbInfo.Add(new BreadcrumbInfoItem(solution.Name, solution.Name, ItemType.Solution));
            breadcrumbInfo.Reverse();

            return breadcrumbInfo.ToArray();
        }
    }

    public class BreadcrumbInfoItem
    {
        public BreadcrumbInfoItem(string id, string name, ItemType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        public string id { get; }

        public string name { get; }

        public ItemType type { get; }
    }
}
