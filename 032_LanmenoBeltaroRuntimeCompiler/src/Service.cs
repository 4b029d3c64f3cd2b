/*
 * Wraps a domain service for code generation. It records each of the service's events and asks the
 * plugin ServiceSourceWriter for the source of a method named CreateService, together with its
 * parameters. Any assemblies the writer reports are added to the solution's reference list so the
 * generated code can compile against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using DomainService = Lanmeno.Beltaro.Domain.Service;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Service : CodeItem<DomainService>
    {
        public const string CreateServiceMethodName = "CreateService";
        public const string EventHandlerMethodName = "RaiseServiceEventHandler";

        /// <summary>
        /// The namespace must be non-empty because it prefixes ServiceTypeName.
        /// </summary>
        private Service(DomainService domainService, string namespaceName, Project project) : base(domainService)
        {
            if (string.IsNullOrEmpty(namespaceName))
                throw new ArgumentNullException(nameof(namespaceName));

            Events = new Events();
            ServiceClassName = SyntaxHelpers.CreateValidIdentifier($"{DomainItem.Name}_{DomainItem.GetHashCode()}");
            ServiceTypeName = $"{namespaceName}.{ServiceClassName}";
            Project = project ?? throw new ArgumentNullException(nameof(project));
        }

        public Events Events { get; }

        public string ServiceClassName { get; }

        public string ServiceTypeName { get; }

        public Project Project { get; }

        public string CreateServiceMethod { get; private set; }

        public IEnumerable<Plugin.Compiler.ParameterDeclaration> Parameters { get; private set; }

        public static Service Create(DomainService domainService, string namespaceName, Project project)
        {
            var service = new Service(domainService, namespaceName, project);

            // Every event of the domain service is wrapped here, not just those selected by a
            // process id filter in Project.
            foreach (var @event in domainService.Events)
                service.Events.Add(new Event(@event, service));

            var serviceSourceWriter = new Plugin.Compiler.ServiceSourceWriter(
                service.DomainItem.CreateCodeGenerator(),
                service.DomainItem.GetServiceData(),
                service.Project.Solution.TypeResolver);
            // The result is a tuple of method source, parameter declarations and required
            // assemblies. CreateServiceMethod and Parameters stay null until they are assigned
            // from it.
            var (methodCode, parameters, assemblies) = serviceSourceWriter.Emit(CreateServiceMethodName, false, true);

            service.CreateServiceMethod = methodCode;
            service.Parameters = parameters;

            if (assemblies != null && assemblies.Any())
                service.Project.Solution.ReferenceAssemblies.Add(assemblies.ToArray());

            return service;
        }
    }
}
