using System;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Compiler;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;
using Lanmeno.Beltaro.Runtime.SDK;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// A service event.
    /// </summary>
    internal class Event : CodeItem<ServiceEvent>
    {
        /// <summary>
        /// Creates an event.
        /// </summary>
        /// <param name="domainServiceEvent">The domain service event.</param>
        /// <param name="service">The service to which the event belongs.</param>
        public Event(ServiceEvent domainServiceEvent, Service service)
            : base(domainServiceEvent)
        {
            // The service is required because the process lookups below go through its project.
            Service = service ?? throw new ArgumentNullException(nameof(service));
            // Computed once at construction and reused wherever the event method is emitted.
            MethodName = domainServiceEvent.GetServiceEventMethodName();

            // Only the first input property becomes a parameter; any further properties are
            // ignored, and with none the parameter stays null.
            if (domainServiceEvent.Input.Properties.Count > 0)
            {
                var inputProperty = domainServiceEvent.Input.Properties[0];
                DataInParameter = ParameterDeclaration.Create(inputProperty.Name, inputProperty.TypeReference, null, service.Project.Solution.TypeResolver);
            }

            // Same rule as the input: first output property only, null when the output has no
            // properties.
            if (domainServiceEvent.Output.Properties.Count > 0)
            {
                var outputProperty = domainServiceEvent.Output.Properties[0];
                DataOutParameter = ParameterDeclaration.Create(outputProperty.Name, outputProperty.TypeReference, null, service.Project.Solution.TypeResolver);
            }
        }

        /// <summary>
        /// Gets the service that defines the event.
        /// </summary>
        public Service Service { get; }

        public string MethodName { get; }

        /// <summary>
        /// Gets the single non-library parameter for the in property of the service event.
        /// </summary>
        public ParameterDeclaration DataInParameter { get; }

        public ParameterDeclaration DataOutParameter { get; }

        #region Process lookups

        /// <summary>
        /// These lookups assume the project holds a process whose id equals this event's id;
        /// otherwise the keyed collection indexer throws.
        /// </summary>
        public string ProcessTypeName => Service.Project.Processes[Id].ProcessTypeName;

        public string InputTypeName => Service.Project.Processes[Id].InputTypeName;

        public string OutputTypeName => Service.Project.Processes[Id].OutputTypeName;

        #endregion
    }
}
