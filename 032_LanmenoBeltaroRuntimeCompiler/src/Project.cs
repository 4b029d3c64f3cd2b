/*
 * Builds the compile model of one domain project. It registers the project's custom types with the
 * solution's TypeResolver, wraps its processes and service events as Process objects, and wraps
 * each service that owns an included event as a Service. An optional list of process ids narrows
 * both processes and service events. A null list includes everything, while an empty list includes
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainProject = Lanmeno.Beltaro.Domain.Project;
using DomainProcess = Lanmeno.Beltaro.Domain.Process;
using DomainProcessBase = Lanmeno.Beltaro.Domain.ProcessBase;
using DomainService = Lanmeno.Beltaro.Domain.Service;
using DomainServiceEvent = Lanmeno.Beltaro.Domain.ServiceEvent;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Project : CodeItem<DomainProject>
    {
        private Project(DomainProject domainProject, Solution solution) : base(domainProject)
        {
            Solution = solution ?? throw new ArgumentNullException(nameof(solution));
            Processes = new Processes();
            Services = new Services();
        }

        public Solution Solution { get; }

        public Processes Processes { get; }

        public Services Services { get; }

        public string CodeFileName => $"{DomainItem.Name}_{DomainItem.GetHashCode()}.cs";

        public static Project Create(DomainProject domainProject, Solution solution, IEnumerable<string> processesToIncludeIds = null)
        {
            var project = new Project(domainProject, solution);

            // Custom types are registered first because Process and Service construction resolve
            // type names through the same TypeResolver.
            project.PopulateCustomTypeReferences();
            project.PopulateProcesses(processesToIncludeIds);
            project.PopulateServices(processesToIncludeIds);

            return project;
        }

        private void PopulateCustomTypeReferences()
        {
            foreach (var domainCustomType in DomainItem.AllCustomTypes)
                Solution.TypeResolver.RegisterCustomType(domainCustomType);
        }

        private void PopulateProcesses(IEnumerable<string> processesToIncludeIds)
        {
            // Filtering is by process Id: for ids {"a"}, a project with processes a and b yields
            // only a.
            var domainProcesses = processesToIncludeIds == null
                ? DomainItem.AllProcesses
                : DomainItem.AllProcesses.Where(process => processesToIncludeIds.Contains(process.Id));

            foreach (var domainProcess in domainProcesses)
                Processes.Add(Process.Create(domainProcess, Runtime.Compiler.Processes.NamespaceName, this));
        }

        private void PopulateServices(IEnumerable<string> processesToIncludeIds)
        {
            var domainServiceEvents = processesToIncludeIds == null
                ? DomainItem.AllServices.SelectMany(s => s.Events)
                : DomainItem.AllServices.SelectMany(service => service.Events,
                                                    (service, @event) => new { service, @event })
                            .Where(c => processesToIncludeIds.Contains(c.@event.Id)).Select(c => c.@event);

            foreach (var domainServiceEvent in domainServiceEvents)
                Processes.Add(Process.Create(domainServiceEvent, Runtime.Compiler.Processes.NamespaceName, this));

            // Only services that own at least one included event are built. Distinct collapses
            // events that share a parent, and OfType drops parents that are not services. The
            // event query is enumerated again here.
            foreach (var domainService in domainServiceEvents.Select(e => e.Parent).Distinct().OfType<DomainService>())
                Services.Add(Service.Create(domainService, Services.NamespaceName, this));
        }
    }
}
