using System.Linq;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.Domain
{
    public abstract class SolutionItem
    {
        internal SolutionItem(Solution solution, SolutionTestHost solutionTestHost)
        {
            this.Solution = solution;
            this.SolutionTestHost = solutionTestHost;
        }

        /// <summary>
        /// Gets the name of this Beltaro item.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the parent folder of this Beltaro item.
        /// </summary>
        public abstract Folder ParentFolder { get; }

        /// <summary>
        /// Gets the fully qualified path to this Beltaro item (fully qualified from the solution).
        /// </summary>
        public abstract string QualifiedPath { get; }

        /// <summary>
        /// Gets the id of this item.
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// Gets the id of this item's parent folder.
        /// </summary>
        protected abstract string ParentFolderId { get; }

        internal SolutionTestHost SolutionTestHost { get; }

        protected Solution Solution { get; }

        /// <summary>
        /// Returns null for an item at solution root. Single throws when the parent id matches zero
        /// or several solution folders. The parent is always created as a plain Folder, not a
        /// TestFixture.
        /// </summary>
        protected Folder GetParentFolder()
        {
            if (string.IsNullOrWhiteSpace(this.ParentFolderId))
            {
                return null;
            }

            var parentSolutionHostFolder = this.Solution.Folders.Single(folder => folder.Id == this.ParentFolderId);
            var parentFolder = new Folder(
                this.Solution,
                this.SolutionTestHost,
                parentSolutionHostFolder
            );

            return parentFolder;
        }

        /// <summary>
        /// Joins parent paths with the delimiter from the root down, e.g. root "A", folder "B",
        /// item "C" gives "A", delimiter, "B", delimiter, "C". Each level reads its parent's lazy
        /// path, so the cost is paid once per instance.
        /// </summary>
        protected virtual string GetQualifiedPath()
        {
            if (this.ParentFolder == null)
            {
                return this.Name;
            }

            return this.ParentFolder.QualifiedPath + SolutionHost.QualifiedPath.delimiter + this.Name;
        }
    }
}
