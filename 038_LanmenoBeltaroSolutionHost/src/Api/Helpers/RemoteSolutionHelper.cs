/*
 * Builds RemoteSolution snapshots of a solution and adds extension methods that find processes,
 * services, projects and events inside it and pass start, stop and execute calls on to
 * RemoteProjectHelper. Lookups walk Projects, then Services or Processes, then Events with LINQ,
 * and throw a plain Exception when nothing matches. Operations that act on a process or service
 * first check that the caller's solution file path matches the loaded one. Start and stop then
 * rebuild ActiveServices from each service's IsActive flag.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.API;
using Lanmeno.Beltaro.SolutionHost.Interfaces;
using Lanmeno.Beltaro.Runtime.API.Extensions;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    internal static class RemoteSolutionHelper
    {
        /// <summary>
        /// Takes the name from the Solution object. Projects get serverSettings flattened through
        /// ToSettingValues, while the settings helper gets serverSettings unchanged alongside the
        /// solution's own settings. The result is marked available with an empty reason.
        /// </summary>
        internal static RemoteSolution CreateNew(Solution solution, string solutionFilePath, string settingsFilePath, string binPath, ContextManager contextManager, string[] activeServices, Settings serverSettings = null)
        {
            return new RemoteSolution()
            {
                Name = solution.Name,
                FilePath = solutionFilePath,
                SettingsFilePath = settingsFilePath,
                Projects = RemoteProjectHelper.CreateNew(solution, binPath, contextManager, serverSettings.ToSettingValues()),
                Settings = RemoteSettingHelper.CreateNew(solution.Settings, serverSettings),
                ActiveServices = activeServices,
                IsAvailable = true,
                NotAvailableReason = string.Empty
            };
        }

        /// <summary>
        /// Used when no Solution object is at hand. The name comes from the file name without its
        /// extension, so "C:\sol\Orders.sln" gives "Orders". Projects are read from binPath, and
        /// settings are derived from the solution file path.
        /// </summary>
        internal static RemoteSolution CreateFromExisting(string solutionFilePath, string settingsFilePath, string binPath, ContextManager contextManager, string[] activeServices, Settings serverSettings)
        {
            return new RemoteSolution()
            {
                Name = Path.GetFileNameWithoutExtension(solutionFilePath),
                FilePath = solutionFilePath,
                SettingsFilePath = settingsFilePath,
                Projects = RemoteProjectHelper.CreateFromExisting(binPath, contextManager, serverSettings.ToSettingValues()),
                Settings = RemoteSettingHelper.CreateFromExisting(solutionFilePath, serverSettings),
                ActiveServices = activeServices,
                IsAvailable = true,
                NotAvailableReason = string.Empty
            };
        }

        /// <summary>
        /// Only forwards the stop to each project. ActiveServices is not recomputed here, unlike in
        /// StopService.
        /// </summary>
        internal static void StopServices(this RemoteSolution solution)
        {
            foreach (var project in solution.Projects)
                 RemoteProjectHelper.StopServices(project);
        }

        /// <summary>
        /// Project-level processes are searched before event handler processes. Because Concat is
        /// lazy, the event query runs only if no project process matches. If an id occurs more than
        /// once, the first match wins.
        /// </summary>
        internal static ProcessInfo FindProcess(this RemoteSolution solution, string processId)
        {
            // Find process among project processes
            var searchProcess = from project in solution.Projects
                                from process in project.Processes
                                where process.Id == processId
                                select new ProcessInfo { Project = project, Process = process };

            // Find process among event handler processes
            var eventProcess = (from project in solution.Projects
                                from service in project.Services
                                from @event in service.Events
                                where @event.Process.Id == processId
                                select new ProcessInfo { Project = project, Process = @event.Process }).AsEnumerable();

            // Combine results
            var allProcesses = searchProcess.Concat(eventProcess);

            // Return process if found
            ProcessInfo processInfo = allProcesses.FirstOrDefault();
            if (processInfo == null)
                throw new Exception(string.Format("Cannot locate process with id [{0}].", processId));
            return processInfo;
        }

        /// <summary>
        /// Ids are compared with ==, which is case-sensitive, and the first matching service across
        /// all projects is returned.
        /// </summary>
        internal static ServiceInfo FindService(this RemoteSolution solution, string serviceId)
        {
            ServiceInfo serviceInfo = (from project in solution.Projects
                                       from service in project.Services
                                       where service.Id == serviceId
                                       select new ServiceInfo { Project = project, Service = service }).FirstOrDefault();
            if (serviceInfo == null)
                throw new Exception(string.Format("Cannot locate service with id [{0}].", serviceId));
            return serviceInfo;
        }

        /// <summary>
        /// The path check runs before the start, so a caller with a mismatched path changes
        /// nothing. Afterwards ActiveServices is rebuilt, so it reflects the IsActive flags.
        /// </summary>
        internal static void StartService(this RemoteSolution solution, string solutionFilePath, ServiceInfo serviceInfo)
        {
            ValidateSolutionFilePath(solution, solutionFilePath);

            RemoteProjectHelper.StartService(serviceInfo.Project, serviceInfo.Service);

            RefreshActiveServicesFromProjects(solution);
        }

        internal static void StopService(this RemoteSolution solution, string solutionFilePath, ServiceInfo serviceInfo)
        {
            ValidateSolutionFilePath(solution, solutionFilePath);

            RemoteProjectHelper.StopService(serviceInfo.Project, serviceInfo.Service);

            RefreshActiveServicesFromProjects(solution);
        }

        /// <summary>
        /// Replaces the whole array in project-then-service order. With services A (active), B
        /// (inactive) and C (active), the result is ["A", "C"].
        /// </summary>
        private static void RefreshActiveServicesFromProjects(this RemoteSolution solution)
        {
            solution.ActiveServices = (from project in solution.Projects
                                       from service in project.Services
                                       where service.IsActive
                                       select service.Id).ToArray();
        }

        /// <summary>
        /// Updates only IsRunning by asking RemoteProjectHelper for each service. It leaves
        /// IsActive and ActiveServices untouched.
        /// </summary>
        internal static void RefreshServicesRunning(this RemoteSolution solution)
        {
            foreach (var project in solution.Projects)
                foreach (var service in project.Services)
                    service.IsRunning = RemoteProjectHelper.IsServiceRunning(project, service);
        }

        internal static IDictionary<string, object> GetProcessDataInDefaultValues(this RemoteSolution solution, string solutionFilePath, ProcessInfo processInfo)
        {
            ValidateSolutionFilePath(solution, solutionFilePath);

            return RemoteProjectHelper.GetProcessDataInDefaultValues(processInfo.Project, processInfo.Process);
        }

        internal static string ExecuteProcess(this RemoteSolution solution, string solutionFilePath, ProcessInfo processInfo, IDictionary<string, string> parameters, bool waitToFinish)
        {
            ValidateSolutionFilePath(solution, solutionFilePath);

            return RemoteProjectHelper.ExecuteProcess(processInfo.Project, processInfo.Process, parameters, waitToFinish);
        }

        internal static RemoteProject FindProject(this RemoteSolution solution, string projectName)
        {
            // Unlike the id lookups, project names match case-insensitively, so "orders" finds
            // "Orders".
            RemoteProject rv = solution.Projects.FirstOrDefault(item => item.Name.Equals(projectName, StringComparison.InvariantCultureIgnoreCase));
            if (rv == null)
                throw new Exception(string.Format("Could not locate project [{0}] in solution [{1}].", projectName, solution.Name));
            return rv;
        }

        internal static RemoteEvent FindEvent(this RemoteSolution solution, string eventId)
        {
            // SingleOrDefault throws InvalidOperationException if two events share the id, whereas
            // FindProcess and FindService take the first match.
            RemoteEvent rv = solution.Projects.SelectMany(proj => proj.Services).SelectMany(serv => serv.Events).SingleOrDefault(e => e.Id == eventId);
            if (rv == null)
                throw new Exception(string.Format("Cannot locate event with ID [{0}].", eventId));
            return rv;
        }

        private static void ValidateSolutionFilePath(this RemoteSolution solution, string path)
        {
            // A plain case-insensitive string comparison with no path normalisation. "C:\A\x.sln"
            // matches "c:\a\X.SLN", but a relative path or different separators do not.
            if (!solution.FilePath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                throw new Exception(string.Format("The solution path [{0}] does not match the path [{1}] of the currently loaded solution.", path, solution.FilePath));
        }
    }
}
