using System;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    /// <summary>
    /// Represents a service within a Beltaro solution.
    /// </summary>
    public class Service : SolutionItem
    {
        private Lazy<Folder> parentFolder;
        private Lazy<string> qualifiedPath;

        /// <summary>
        /// Initializes a new instance of the Service class.
        /// </summary>
        /// <param name="solution">The Beltaro solution that contains the service</param>
        /// <param name="solutionTestHost">The SolutionTestHost of this service</param>
        /// <param name="solutionHostService">The underlying solution host service</param>
        internal Service(SolutionHost.Model.Solution solution, SolutionTestHost solutionTestHost, SolutionHost.Model.Service solutionHostService)
            : base(solution, solutionTestHost)
        {
            // Deferred so that parent lookup and path building run on first access rather than in
            // the constructor. Lazy's default mode is thread-safe, and once computed the value
            // stays cached for this instance.
            this.parentFolder = new Lazy<Folder>(() => GetParentFolder());
            this.qualifiedPath = new Lazy<string>(() => GetQualifiedPath());
            this.SolutionHostService = solutionHostService;
        }

        /// <summary>
        /// Gets the service name.
        /// </summary>
        public override string Name
        {
            // Read live from the host service on every access; the name is not cached.
            get
            {
                return GetName();
            }
        }

        /// <summary>
        /// Gets the service's parent folder.
        /// </summary>
        public override Folder ParentFolder
        {
            get
            {
                return this.parentFolder.Value;
            }
        }

        /// <summary>
        /// Gets the service's qualified path.
        /// </summary>
        public override string QualifiedPath
        {
            get
            {
                return this.qualifiedPath.Value;
            }
        }

        public override string Id
        {
            get
            {
                return GetId();
            }
        }

        protected override string ParentFolderId
        {
            get
            {
                return GetParentFolderId();
            }
        }

        protected SolutionHost.Model.Service SolutionHostService { get; }

        /// <summary>
        /// Start this service.
        /// </summary>
        /// <returns>True if the service was started successfully, false otherwise</returns>
        public bool Start()
        {
            // Started by Id; the outcome is reported as a bool rather than by throwing.
            return this.SolutionTestHost.StartService(this.Id);
        }

        /// <summary>
        /// Stop this service.
        /// </summary>
        /// <returns>True if the service was stopped successfully, false otherwise</returns>
        public bool Stop()
        {
            return this.SolutionTestHost.StopService(this.Id);
        }

        private string GetId()
        {
            return this.SolutionHostService.Id;
        }

        private string GetName()
        {
            return this.SolutionHostService.Name;
        }

        private string GetParentFolderId()
        {
            return this.SolutionHostService.FolderId;
        }
    }
}
