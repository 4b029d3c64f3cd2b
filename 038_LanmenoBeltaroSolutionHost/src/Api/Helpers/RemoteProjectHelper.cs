/*
 * Keeps a process-wide registry of compiled projects keyed by project name and hands them to
 * callers as RemoteProject descriptors. CreateNew compiles a solution, and CreateFromExisting
 * loads the DLLs already in a bin folder. Both empty the registry first, then wrap each assembly
 * in a CompiledProject, build its RemoteProject and register it. The service and process extension
 * methods look up the compiled project by the remote project's name, so one of the create methods
 * must run before them or the lookup throws.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Runtime.API;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    internal static class RemoteProjectHelper
    {
        /// <summary>
        /// Shared by every caller and emptied by each create call, so a RemoteProject from an
        /// earlier call resolves only if a project with the same name is registered again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CompiledProject> CompiledProjects;

        static RemoteProjectHelper()
        {
            CompiledProjects = new ConcurrentDictionary<string, CompiledProject>();
        }

        internal static RemoteProject[] CreateNew(Solution solution, string solutionBinPath, ContextManager contextManager, SettingValues settingValues)
        {
            CompiledProjects.Clear();
            var remoteProjects = new List<RemoteProject>();
            foreach (var compilationOutputs in CompiledSolution.CompileOnly(solution, solutionBinPath))
            {
                var compiledProject = new CompiledProject(compilationOutputs.CompiledAssemblyPath, contextManager, settingValues);
                var remoteProject = Create(compiledProject);
                remoteProjects.Add(remoteProject);
                // GetOrAdd keeps the first compiled project for a name. If two outputs share a
                // name, both RemoteProjects are returned, but both resolve to the first.
                CompiledProjects.GetOrAdd(remoteProject.Name, compiledProject);
            }

            return remoteProjects.OrderBy(item => item.Name).ToArray();
        }

        internal static RemoteProject[] CreateFromExisting(string solutionBinPath, ContextManager contextManager, SettingValues settingValues)
        {
            CompiledProjects.Clear();
            // Only top-level DLLs are read, and each one is treated as a project assembly.
            var compiledAssemblyPaths = System.IO.Directory.GetFiles(solutionBinPath, "*.dll", System.IO.SearchOption.TopDirectoryOnly);
            var remoteProjects = new List<RemoteProject>();
            foreach (var assemblyPath in compiledAssemblyPaths)
            {
                var compiledProject = new CompiledProject(assemblyPath, contextManager, settingValues);
                var remoteProject = Create(compiledProject);
                remoteProjects.Add(remoteProject);
                CompiledProjects.GetOrAdd(remoteProject.Name, compiledProject);
            }

            return remoteProjects.OrderBy(item => item.Name).ToArray();
        }

        internal static void RefreshSettingValues(SettingValues settingValues)
        {
            foreach (var compiledProject in CompiledProjects.Values)
            {
                // Every registered project gets the same SettingValues instance; RemoteProject
                // objects are not touched.
                compiledProject.SettingValues = settingValues;
            }
        }

        internal static void StartService(this RemoteProject project, RemoteService service)
        {
            // A service that is already running is left alone, so calling this twice starts it
            // once.
            if (service.IsRunning) return;
            FindCompiledProject(project.Name).StartService(service.Id);
            service.IsActive = service.IsRunning = true;
        }

        internal static void StopServices(this RemoteProject project)
        {
            foreach (var service in project.Services)
            {
                project.StopService(service);
            }
        }

        internal static void StopService(this RemoteProject project, RemoteService service)
        {
            // Only a running service is stopped in the compiled project, but IsActive is cleared
            // either way.
            if (service.IsRunning)
            {
                FindCompiledProject(project.Name).StopService(service.Id);
                service.IsRunning = false;
            }
            service.IsActive = false;
        }

        internal static bool IsServiceRunning(this RemoteProject project, RemoteService service)
        {
            // Asks the compiled project rather than reading the RemoteService.IsRunning flag, so
            // the two can differ.
            return FindCompiledProject(project.Name).IsServiceRunning(service.Id);
        }

        internal static IDictionary<string, object> GetProcessDataInDefaultValues(this RemoteProject project, RemoteProcess process)
        {
            return FindCompiledProject(project.Name).GetProcessDataInDefaultValues(process.Id);
        }

        internal static string ExecuteProcess(this RemoteProject project, RemoteProcess process, IDictionary<string, string> parameters, bool waitToFinish)
        {
            // Find the compiled project corresponding to the remote project
            var compiledProject = FindCompiledProject(project.Name);

            // Selectively convert from string to actual parameter types
            var processParameters = new Dictionary<string, object>();
            // Keys that match no input parameter are dropped. Matched values are converted from
            // string and stored under the parameter's own Name: with only Count declared,
            // {Count:"5", Extra:"x"} yields a single Count entry.
            foreach (var item in parameters)
            {
                var p = RemoteProcessHelper.FindInputParameter(process, item.Key, false);
                if (p != null) processParameters.Add(p.Name, RemoteParameterHelper.ConvertFromActualType(p, item.Value));
            }

            var returnData = compiledProject.Execute(process.Id, processParameters, waitToFinish);
            var output = JsonConvert.SerializeObject(returnData);
            // The process runs either way. Without waiting, the serialized result is discarded and
            // an empty JSON object is returned.
            return waitToFinish ? output : "{}";
        }

        #region Helpers

        private static CompiledProject FindCompiledProject(string projectName)
        {
            CompiledProject compiledProject;
            // Throws a plain Exception when the name is not registered, for example before any
            // create call.
            if (!CompiledProjects.TryGetValue(projectName, out compiledProject)) throw new Exception($"Could not locate the compiled assembly for project [{projectName}].");
            return compiledProject;
        }

        #region Create

        private static RemoteProject Create(CompiledProject compiledProject)
        {
            // Services are built from the assembly's descriptors and matched to the compiled
            // service instances by name.
            return new RemoteProject()
            {
                Name = compiledProject.AssemblyInfo.Project.Name,
                Folders = RemoteFolderHelper.Create(compiledProject.AssemblyInfo.Folders),
                Processes = RemoteProcessHelper.Create(compiledProject.AssemblyInfo.Processes),
                Services = RemoteServiceHelper.Create(compiledProject.AssemblyInfo.Services, compiledProject.Services)
            };
        }

        #endregion

        #endregion
    }
}
