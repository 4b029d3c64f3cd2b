using Lanmeno.Beltaro.Domain.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a folder in the solution configuration, which can be used to group
    /// processes and subfolders.
    /// </summary>
    public class Folder : ItemContainer
    {
        public Folder()
            : this("Folder1")
        {
        }

        public Folder(string name, string id = null)
            : base(name, id)
        {
        }

        /// <summary>
        /// Used by Copy and available to derived folder types so they can copy the shared container
        /// state.
        /// </summary>
        protected Folder(Folder copyFrom, ref Dictionary<string, string> idMap, string newId = null)
            : base(copyFrom, ref idMap, newId)
        {
        }

        /// <summary>
        /// Determines whether or not the folder (or any subfolders) contain
        /// any test processes.
        /// </summary>
        /// <returns>True if any tests are contained within the folder.</returns>
        public bool HasAnyTests()
        {
            return GetDescendantsOfType<Process>().Any(x => x.ProcessType == ProcessType.Test);
        }

        public virtual bool IsInTestProject()
        {
            // True when any ancestor is a TestProject, however deeply the folder is nested.
            return GetFirstParent<TestProject>() != null;
        }

        /// <summary>
        /// Returns a copy of the <see cref="DomainItem"/>.  Does not generate new
        /// ids for child items.
        /// </summary>
        /// <param name="idMap">An ID map to update with old/new item IDs.</param>
        /// <param name="newId">An optional new ID for the copy.</param>
        /// <returns>A copy of the <see cref="DomainItem"/>.</returns>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new Folder(this, ref idMap, newId);
        }
    }
}
