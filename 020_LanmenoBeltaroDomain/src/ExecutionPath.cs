using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents the execution path for a service function call.  This can comprise of a number of functions.
    /// </summary>
    public class ExecutionPath : FunctionContainer
    {
        private string pluginId;
        private ITypeReference result;
        private IterationHint iterationHint;
        private bool constitutesControlFlow;

        public ExecutionPath()
        : this("ExecutionPath1")
        { }

        public ExecutionPath(string name, string id = null) : base(name, id)
        {
            iterationHint = IterationHint.Unset;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom">The <see cref="ExecutionPath"/> to copy.</param>
        /// <param name="idMap">An ID map to update with old/new item IDs.</param>
        /// <param name="newId">An optional new ID for the copy.</param>
        private ExecutionPath(ExecutionPath copyFrom, ref Dictionary<string, string> idMap, string newId = null) : base(copyFrom, ref idMap, newId)
        {
            pluginId = copyFrom.pluginId;
            result = copyFrom.result;
            iterationHint = copyFrom.iterationHint;
            constitutesControlFlow = copyFrom.constitutesControlFlow;
        }

        /// <summary>
        /// The ID of the plugin that provides the service function that this exuecution path is for.
        /// </summary>
        public string PluginId
        {
            get { return pluginId; }
            set { this.ChangeProperty(ref pluginId, value); }
        }

        /// <summary>
        /// The result of this execution path, this is derived from the service function that this execution path
        /// is for.
        /// </summary>
        public ITypeReference Result
        {
            get { return result; }
            // Only set internally, since the value comes from the service function this path is
            // for.
            internal set { this.ChangeProperty(ref result, value); }
        }

        /// <summary>
        /// The iteration hint for this execution path.
        /// </summary>
        public IterationHint IterationHint
        {
            get { return iterationHint; }
            set { this.ChangeProperty(ref iterationHint, value); }
        }

        /// <summary>
        /// Indicates that execution path constitutes a control flow.
        /// </summary>
        public bool ConstitutesControlFlow
        {
            get { return constitutesControlFlow; }
            set { this.ChangeProperty(ref constitutesControlFlow, value); }
        }

        /// <summary>
        /// Returns a copy of the <see cref="ExecutionPath"/>.  Does not generate new
        /// ids for child items.
        /// </summary>
        /// <param name="idMap">An ID map to update with old/new item IDs.</param>
        /// <param name="newId">An optional new ID for the copy.</param>
        /// <returns>A copy of the <see cref="ExecutionPath"/>.</returns>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new ExecutionPath(this, ref idMap, newId);
        }
    }
}
