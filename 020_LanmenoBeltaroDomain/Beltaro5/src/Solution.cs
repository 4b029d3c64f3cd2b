using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// A solution: its settings and its projects.
    /// </summary>
    public class Solution : DomainItem
    {
        public Solution()
            : this("Solution1")
        {
        }

        public Solution(string name, string id = null)
            : base(name, id)
        {
            Settings = new Settings();
            Settings.CollectionChanged += (x, y) => HandleCollectionChange(y);
            Projects = new ObservableCollection<Project>();
            Projects.CollectionChanged += (x, y) => HandleCollectionChange(y);
        }

        public Settings Settings { get; }

        public ObservableCollection<Project> Projects { get; }

        public IEnumerable<CustomType> AllCustomTypes => GetDescendantsOfType<CustomType>().Where(c => !(c.Parent is ProcessBase));

        /// <summary>
        /// Whether the solution is being filled from a file (see <see cref="GetLoadingContext"/>).
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Marks the solution as being loaded until the returned object is disposed.
        /// </summary>
        public IDisposable GetLoadingContext()
        {
            IsLoading = true;
            return new LoadingContext(this);
        }

        private class LoadingContext : IDisposable
        {
            private readonly Solution solution;

            public LoadingContext(Solution solution) => this.solution = solution;

            public void Dispose() => solution.IsLoading = false;
        }
    }
}
