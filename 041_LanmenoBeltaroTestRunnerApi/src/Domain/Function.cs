using System;
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public abstract class Function : SolutionItem
    {
        private readonly Lazy<Folder> parentFolder;

        private readonly Lazy<string> qualifiedPath;

        /// <summary>
        /// Parent and path are lazy, so reading them is deferred until first use.
        /// </summary>
        internal Function(Solution solution, SolutionTestHost solutionTestHost, Process solutionHostFunction) : base(solution, solutionTestHost)
        {
            this.parentFolder = new Lazy<Folder>(GetParentFolder);
            this.qualifiedPath = new Lazy<string>(GetQualifiedPath);
            this.SolutionHostFunction = solutionHostFunction;
        }

        /// <summary>
        /// Gets the name of this function.
        /// </summary>
        public override string Name => this.GetName();

        /// <summary>
        /// Gets the parent fixture of this function
        /// </summary>
        public override Folder ParentFolder => parentFolder.Value;

        /// <summary>
        /// Gets the fully qualified path to this function (fully qualified from the solution).
        /// </summary>
        public override string QualifiedPath => this.qualifiedPath.Value;

        /// <summary>
        /// Gets the id of this function (the Solution.Process.Id).
        /// </summary>
        public override string Id => this.GetId();

        /// <summary>
        /// Gets the id of this function's parent fixture.
        /// </summary>
        protected override string ParentFolderId => this.GetParentFolderId();

        protected Process SolutionHostFunction { get; }

        /// <param name="failureCallStackProcessIds">Only used for process functions.</param>
        internal ProcessOutcome Run(Dictionary<string, string> parameters, out IReadOnlyList<string> failureCallStackProcessIds)
        {
            // The process is looked up by this function's id, which is the solution process id.
            return this.SolutionTestHost.ExecuteProcess(this.Id, parameters, out failureCallStackProcessIds);
        }

        /// <summary>
        /// Every declared input parameter gets an entry. A name with no matching set-up result maps
        /// to null rather than being left out, so the process always receives its full parameter
        /// list.
        /// </summary>
        protected Dictionary<string, string> GetParameters(Dictionary<string, string> combinedSetUpResults)
        {
            var parameters = new Dictionary<string, string>();

            foreach (var parameter in this.SolutionHostFunction.InputParameters)
            {
                string? value = combinedSetUpResults.ContainsKey(parameter.Name) ? combinedSetUpResults[parameter.Name] : null;
                parameters.Add(parameter.Name, value);
            }

            return parameters;
        }

        private string GetId()
        {
            return this.SolutionHostFunction.Id;
        }

        private string GetName()
        {
            return this.SolutionHostFunction.Name;
        }

        private string GetParentFolderId()
        {
            return this.SolutionHostFunction.FolderId;
        }
    }
}
