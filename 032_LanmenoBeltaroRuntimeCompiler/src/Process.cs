/*
 * Wraps a domain process or service event as a compilable process. It derives the generated class
 * name, the full type name and the input and output type names, then fills the function list.
 * Instances come only from the two Create factories. Each factory builds the object before adding
 * functions, so every function is created with a fully set-up parent whose Project and type names
 * it can read.
 */
using System;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using DomainProcess = Lanmeno.Beltaro.Domain.Process;
using DomainProcessBase = Lanmeno.Beltaro.Domain.ProcessBase;
using DomainServiceEvent = Lanmeno.Beltaro.Domain.ServiceEvent;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    internal class Process : CodeItem<DomainProcessBase>
    {
        public static readonly string ContextName = SyntaxHelpers.CreateValidIdentifier("context_");
        public static readonly string LockObjectName = SyntaxHelpers.CreateValidIdentifier("lockObject_");

        /// <summary>
        /// Input and output type names are resolved through the solution's TypeResolver here, so
        /// the custom types they use must be registered before a Process is built.
        /// </summary>
        private Process(DomainProcessBase domainItem, string namespaceName, Project project, bool singleInstance) : base(domainItem)
        {
            if (string.IsNullOrEmpty(namespaceName))
                throw new ArgumentNullException(nameof(namespaceName));

            Project = project ?? throw new ArgumentNullException(nameof(project));

            SingleInstance = singleInstance;
            // The domain item's hash code is appended, so two processes both named "Order" get
            // different class names whenever their hash codes differ.
            ProcessClassName = SyntaxHelpers.CreateValidIdentifier($"{DomainItem.Name}_{DomainItem.GetHashCode()}");
            ProcessTypeName = $"{namespaceName}.{ProcessClassName}";
            InputTypeName = Project.Solution.TypeResolver.GetCodeTypeName(DomainItem.Input.ToTypeReference());
            OutputTypeName = Project.Solution.TypeResolver.GetCodeTypeName(DomainItem.Output.ToTypeReference());
            Functions = new Functions();
        }

        public Project Project { get; }

        public string ProcessClassName { get; }

        public string ProcessTypeName { get; }

        public string InputTypeName { get; }

        public string OutputTypeName { get; }

        public bool SingleInstance { get; }

        public Functions Functions { get; }

        public static Process Create(DomainProcess domainProcess, string namespaceName, Project project)
        {
            var process = new Process(domainProcess, namespaceName, project, domainProcess.SingleInstance);

            process.PopulateFunctions();

            return process;
        }

        /// <summary>
        /// Service events are always built with SingleInstance set to false.
        /// </summary>
        public static Process Create(DomainServiceEvent domainServiceEvent, string namespaceName, Project project)
        {
            var process = new Process(domainServiceEvent, namespaceName, project, false);

            process.PopulateFunctions();

            return process;
        }

        private void PopulateFunctions()
        {
            foreach (var domainFunction in DomainItem.Functions)
                Functions.Add(FunctionManager.Create(domainFunction, this));
        }
    }
}
